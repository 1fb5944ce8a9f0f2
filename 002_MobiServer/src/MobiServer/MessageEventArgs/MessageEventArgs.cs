/*
 * Message kinds and an immutable event argument carrying a message text with its kind.
 */
using System;

namespace MobiServer {
	//メッセージの状態
	public enum States {
		MESSAGE ,
		ERROR ,
		DEBUG
	}

	/// <summary>
	/// MessageEventArgs メッセージとその状態
	/// </summary>
	public class MessageEventArgs : System.EventArgs {

		private string message = "" ;
		private States state = States.MESSAGE ;

		/// <summary>
		/// A message given without a state is treated as a normal MESSAGE.
		/// </summary>
		public MessageEventArgs (string message) : this (message , States.MESSAGE) {
		}
		public MessageEventArgs (string message , States state){
			this.message = message ;
			this.state = state ;
		}

		public string Message {
			get { return this.message ; }
		}
		public States State {
			get { return this.state ; }
		}
	}
}
