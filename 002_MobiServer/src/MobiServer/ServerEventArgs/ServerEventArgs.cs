/*
 * Carries one server event to its handlers: either a line split into text fields, a raw byte
 * block, or a change in connection state, each optionally tagged with a client ID. Each
 * constructor fills exactly one payload and leaves the others null, with state None for the data
 * constructors, so a receiver tells the kinds apart by which property is set. ClientID stays 0
 * when no client is given.
 */
using System;

namespace MobiServer {
	/// <summary>
	/// ServerEventArgs の概要の説明です。
	/// </summary>
	public class ServerEventArgs :System.EventArgs {

		private string[] args = null;
		private byte[] bytes = null					;
		private ClientConnectStates state = ClientConnectStates.None;
		private int clientID = 0;
		
		public ServerEventArgs(string[] args){
			this.args = args ;
			this.bytes = null ;
			this.state = ClientConnectStates.None ;
		}
		public ServerEventArgs(byte[] bytes){
			this.bytes = bytes ;
			this.args = null ;
			this.state = ClientConnectStates.None ;
		}

		public ServerEventArgs(string[] args , int clientID){
			this.args = args ;
			this.bytes = null ;
			this.clientID = clientID ;
			this.state = ClientConnectStates.None ;

		}
		public ServerEventArgs(byte[] bytes, int clientID){
			this.bytes = bytes ;
			this.args = null ;
			this.clientID = clientID ;
			this.state = ClientConnectStates.None ;
		}

		public ServerEventArgs(ClientConnectStates state, int clientID){
			this.bytes = null ;
			this.args = null ;
			this.clientID = clientID ;
			this.state = state ;
		}
		
		public string[] Args {
			get { return this.args ; }
		}
		public byte[] Bytes {
			get { return this.bytes ; }
		}
		public int ClientID {
			get { return this.clientID ; }
		}
		public ClientConnectStates ConnectState {
			get { return this.state ;}
		}
	}
}
