/*
 * Handles one TCP client: a background thread reads the socket and turns the byte stream into
 * events, while WriteSocket sends from the caller's thread. Incoming bytes are cut into text lines
 * on the server's DELIMITER_LINE, each split by server.Split, or, after a DELIMITER_BINARY, into a
 * byte block running up to the next DELIMITER_BINARY. Each line, block, connect and disconnect is
 * delivered to every handler in server.readHandlerHolder. The read thread waits until the server's
 * table returns this object for its ID before announcing Connect, and ends by calling Close;
 * Dispose from the server side breaks the read and leaves the table entry to the server.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Net;
using System.Net.Sockets;

namespace MobiServer
{
	/// <summary>
	/// ClientThread クライアント一つ分の接続（受信スレッドと送信）
	/// </summary>
	public class ClientThread : IDisposable
	{
		//送受信の文字コード
		static readonly Encoding ENCODING = Encoding.UTF8 ;
		/// <summary>
		/// Size of each socket read; a line or block may span several reads, so leftovers are kept
		/// in a MemoryStream.
		/// </summary>
		const int BUFFER_SIZE = 4096 ;

		TCPServer server = null ;
		TcpClient tcpClient = null ;
		NetworkStream stream = null ;
		EndPoint remoteEndPoint = null ;
		int clientID = 0 ;

		/// <summary>
		/// Set by Dispose on another thread, hence volatile; it stops the registration wait and
		/// tells Close not to remove the table entry itself.
		/// </summary>
		volatile bool disposed = false ; //サーバー側から閉じた

		//書き込み中（TCPServerが設定する）
		public bool threadWriting = false ;

		//コンストラクタ
		public ClientThread(TCPServer server , TcpClient tcpClient , int clientID)
		{
			this.server = server ;
			this.tcpClient = tcpClient ;
			this.clientID = clientID ;
			this.stream = tcpClient.GetStream () ;
			this.remoteEndPoint = tcpClient.Client.RemoteEndPoint ;

			//受信スレッド起動
			Thread thread = new Thread (new ThreadStart(this.Read)) ;
			thread.IsBackground = true ;
			thread.Start () ;
		}

		//クライアントのアドレスとポート
		public EndPoint RemoteEndPoint {
			get { return this.remoteEndPoint ; }
		}

		//受信スレッド
		private void Read(){
			try{
				//サーバーに登録されるまで待つ（GetClientで引けるように）
				while(this.server.GetClient (this.clientID) != this && ! this.disposed) Thread.Sleep (1) ;
				this.Notify (new ServerEventArgs (ClientConnectStates.Connect , this.clientID)) ;

				MemoryStream received = new MemoryStream () ; //未処理のデータ
				byte[] buffer = new byte[BUFFER_SIZE] ;
				bool binary = false ; //バイナリ受信中
				int searched = 0 ; //バイナリの終わりを探し終えた位置
				int size ;
				while((size = this.stream.Read (buffer , 0 , buffer.Length)) > 0){
					received.Write (buffer , 0 , size) ;
					byte[] data = received.GetBuffer () ;
					int length = (int)received.Length ;

					byte[] lineDelimiter = ENCODING.GetBytes (this.server.DELIMITER_LINE) ;
					byte[] binaryDelimiter = ENCODING.GetBytes (this.server.DELIMITER_BINARY) ;
					int start = 0 ;
					while(true){
						if(binary){
							//境界と境界の間が画像
							int end = IndexOf (data , length , binaryDelimiter , Math.Max (start , searched)) ;
							if(end < 0){
								searched = length - binaryDelimiter.Length + 1 ;
								break ;
							}
							byte[] bytes = new byte[end - start] ;
							Array.Copy (data , start , bytes , 0 , bytes.Length) ;
							this.Notify (new ServerEventArgs (bytes , this.clientID)) ;
							// Skips the closing delimiter and returns to line mode; the loop
							// continues because the buffer may hold more complete items.
							start = end + binaryDelimiter.Length ;
							binary = false ;
							continue ;
						}
						int lineEnd = IndexOf (data , length , lineDelimiter , start) ;
						// Binary mode is entered only while the server's checkBoxBinary is
						// checked; otherwise the binary delimiter is treated as ordinary text.
						int binaryStart = this.server.checkBoxBinary.Checked ? IndexOf (data , length , binaryDelimiter , start) : -1 ;
						// Whichever delimiter comes first wins: a binary delimiter before the next
						// line end starts a block, so the bytes after it are not read as a line.
						if(binaryStart >= 0 && (lineEnd < 0 || binaryStart < lineEnd)){
							//バイナリへ移行
							start = binaryStart + binaryDelimiter.Length ;
							binary = true ;
						}
						else if(lineEnd >= 0){
							//1行
							string line = ENCODING.GetString (data , start , lineEnd - start) ;
							// The decoded line, without its delimiter, is split by the server into
							// an argument array before delivery.
							this.Notify (new ServerEventArgs (this.server.Split (line) , this.clientID)) ;
							start = lineEnd + lineDelimiter.Length ;
						}
						else break ;
					}
					//処理した分を捨てる
					if(start > 0){
						// The unprocessed tail is copied into a fresh stream so the next read
						// appends after it; searched is shifted by the same amount to keep
						// pointing at the same byte.
						received = new MemoryStream () ;
						received.Write (data , start , length - start) ;
						searched -= start ;
					}
				}
			}
			catch{
				//読み込み失敗・切断
			}
			try{
				// Reached both when Read returns zero because the peer closed and when the loop
				// fails with an exception.
				this.Close () ;
			}
			catch{}
		}

		//data[start , length) でpatternが始まる位置
		private static int IndexOf(byte[] data , int length , byte[] pattern , int start){
			// An empty pattern never matches, so an empty delimiter yields no lines or blocks.
			if(pattern.Length == 0) return -1 ;
			// Tries every position where the whole pattern still fits before length; array bytes
			// past length are ignored.
			for(int i = start ; i <= length - pattern.Length ; i++){
				int j = 0 ;
				while(j < pattern.Length && data[i + j] == pattern[j]) j++ ;
				if(j == pattern.Length) return i ;
			}
			return -1 ;
		}

		//ReadHandlerに知らせる
		private void Notify(ServerEventArgs e){
			// Handlers run on this read thread; an exception from one is reported and the
			// remaining handlers still run.
			foreach(ReadHandler readHandler in this.server.readHandlerHolder.Values){
				try{
					readHandler (this , e) ;
				}
				catch(Exception ex){
					this.server.PrintError (ex.Message) ;
				}
			}
		}

		//切断：受信スレッドの最後に一度だけ
		private void Close(){
			this.tcpClient.Close () ;
			//サーバーが閉じたときはCloseAllThreadsがテーブルを消去する
			if(! this.disposed) this.server.RemoveClient (this.clientID) ;
			this.server.PrintMessage ("クライアント({0})が切断しました．" , this.clientID) ;
			this.Notify (new ServerEventArgs (ClientConnectStates.Disconnect , this.clientID)) ;
		}

		//送信
		public void WriteSocket(string[] args){
			try{
				// The server's Join builds the whole outgoing text, which is written in one call;
				// failures are reported, not thrown.
				byte[] data = ENCODING.GetBytes (this.server.Join (args)) ;
				this.stream.Write (data , 0 , data.Length) ;
			}
			catch(Exception e){
				this.server.PrintError (e.Message) ;
			}
		}

		//サーバーから閉じる：受信スレッドが終わる
		public void Dispose(){
			this.disposed = true ;
			try{
				// Shutting down first makes the blocked Read on the receive thread return or fail,
				// so that thread reaches Close; any error here is ignored.
				this.tcpClient.Client.Shutdown (SocketShutdown.Both) ;
			}
			catch{}
			this.tcpClient.Close () ;
		}
	}
}
