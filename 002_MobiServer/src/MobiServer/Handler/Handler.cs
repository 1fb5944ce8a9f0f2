using System;

namespace MobiServer {
	//メッセージ表示用
	public delegate void MessageHandler (object sender , MessageEventArgs e) ;
	//送信用
	public delegate void WriteHandler (object sender , ServerEventArgs e) ;
	//受信用
	public delegate void ReadHandler (object sender , ServerEventArgs e) ;
}
