/*
 * Connection states passed to read handlers when a client connects or disconnects.
 */
using System;

namespace MobiServer {
	//クライアントの接続状態
	public enum ClientConnectStates {
		None ,
		Connect ,
		Disconnect
	}
}
