/*
 * Hosts a TCP listener inside a WinForms control. StartServer reads the IP, port and delimiters
 * from the controls and calls Start, which binds the listener and runs Wait on a background
 * thread. Wait accepts connections, gives each an ID and a ClientThread, and stores it in
 * clientHolder. WriteAllSockets joins a string array with DELIMITER_ARGS plus DELIMITER_LINE and
 * writes it to every stored client, and Split breaks incoming text on DELIMITER_ARGS. Stop closes
 * the listener, disposes the clients and aborts the accept thread. Settings are loaded in the
 * constructor and saved in Dispose.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

using MobiServer;

namespace MobiServer
{
	/// <summary>
	/// TCPServer の概要の説明です。
	/// </summary>
	public class TCPServer : System.Windows.Forms.UserControl

	{
		private System.Windows.Forms.GroupBox groupBoxServer;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label16;
		private System.Windows.Forms.Button buttonServerStop;
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.NumericUpDown numericUpDownPort;
		private System.Windows.Forms.Button buttonServerStart;
		private System.Windows.Forms.GroupBox groupBoxDelimiter;
		private System.Windows.Forms.GroupBox groupBoxBinary;
		private System.Windows.Forms.GroupBox groupBoxSetting;
		private System.Windows.Forms.CheckBox checkBoxAutoStart;
		private System.Windows.Forms.CheckBox checkBoxLocalHost;
		internal System.Windows.Forms.ComboBox comboBoxDelimiterItem;
		internal System.Windows.Forms.ComboBox comboBoxDelimiterLine;
		internal System.Windows.Forms.CheckBox checkBoxBinary;
		private System.Windows.Forms.TextBox textBoxBinary;
		private System.Windows.Forms.ComboBox comboBoxIP;

		/// <summary> 
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// This path is relative to Application.StartupPath, and SaveSetting and LoadSetting build
		/// it the same way; if the file is missing, the designer defaults stay in place.
		/// </summary>
		const string SETTING_FILE = @"setting\setting_server.txt" ;
		

		const string LOCAL_IP = "127.0.0.1";
		/// <summary>
		/// IDs run from 1 up to this value, and Wait wraps back to 1 after it. CLIENT_CNT_MAX caps
		/// the number of registered clients; connections beyond it are closed at once.
		/// </summary>
		const int CLIENT_ID_MAX = 10 ;
		const int CLIENT_CNT_MAX = 10 ;
		/// <summary>
		/// A ReceiveTimeout of 0 means reads wait without limit, while sends give up after one
		/// second.
		/// </summary>
		const int RECEIVE_TIMEOUT =  0 ; //ms
		const int SEND_TIMEOUT = 1000 ; //ms

		TcpListener tcpListener = null;
		IPAddress ipAddress = null;

		int port = 0 ;

		
		/// <summary>
		/// Maps an int client ID to its ClientThread. Wait adds entries under lock(this), and
		/// WriteAllSockets iterates under the same lock.
		/// </summary>
		Hashtable clientHolder = new Hashtable ();
		/// <summary>
		/// Holds the accept thread under key 0; CloseAllThreads aborts whatever is still alive here
		/// and then clears it.
		/// </summary>
		Hashtable threadHolder = new Hashtable ();
		/// <summary>
		/// The next ID to try. Wait advances it only while it collides with an ID in use, so an ID
		/// freed by RemoveClient can be handed out again.
		/// </summary>
		int clientID = 1; //次に割り当てるクライアントID

		//ReadHandlerを格納するハッシュテーブル
		internal System.Collections.Hashtable readHandlerHolder = null ;


		//デリミター
		public string DELIMITER_LINE = ""; //クライアントから送られてきた文字列の行と行の区切り文字
		public string DELIMITER_ARGS = ""; //行の中の項目の区切り文字

		public string DELIMITER_BINARY = "";


		/// <summary>
		/// Set and cleared within one Stop call, so it only turns away a Stop that starts while
		/// CloseAllThreads is still running.
		/// </summary>
		bool closing = false ;

#region イベントハンドラ
		public event MobiServer.MessageHandler messageHandler = null ;
		public event MobiServer.WriteHandler writeHandler = null ;

		/// <summary>
		/// Sends the event's Args to all clients and reports any exception through PrintError, so
		/// nothing is thrown back to whoever raised the event.
		/// </summary>
		public void OnServerWriteEvent(object sender, MobiServer.ServerEventArgs e){
			try{
				WriteAllSockets (e.Args) ;
			}
			catch(Exception ex){
				PrintError (ex.Message) ;
			}
		}
#endregion

		//コンストラクタ
		public TCPServer()
		{
			// この呼び出しはデザイナのために必要です。
			InitializeComponent();

			this.textBoxBinary.Text = BOUNDARY;
			// Runs before InitIP, InitDelimiter and the auto-start check, so the saved port, flags
			// and delimiters are in place before any of them is used. If the file is malformed,
			// the fields read before the failing one keep their loaded values.
			this.LoadSetting ();

			this.readHandlerHolder = new System.Collections.Hashtable ();

			closing = false ;

			//IP
			this.InitIP ();

			//区切り文字
			this.InitDelimiter ();


			//自動スタート
			if(this.checkBoxAutoStart.Checked) this.StartServer (); 
		}

		//IPアドレスの初期化
		private void InitIP(){

			//ホスト名取得
			string hostname = Dns.GetHostName();
			
			//IPアドレス(複数)取得
			IPAddress[] adrList = Dns.Resolve(hostname).AddressList;
			
			//Combobox加える
			foreach(IPAddress ip in adrList) {
				// Skips addresses already listed, so each resolved address appears once.
				if(!this.comboBoxIP.Items.Contains(ip.ToString()))
					this.comboBoxIP.Items.Add(ip.ToString());
			}
			//アイテムをセレクト
			this.comboBoxIP.SelectedItem = this.comboBoxIP.Text = adrList[0].ToString();
		}
		//デリミターの初期化
		private void InitDelimiter(){
			// SelectedItem is null when nothing is selected, so ToString throws and the catch
			// falls back to the first item. Regex.Unescape turns the escaped display form into
			// real characters, so "\t" becomes a tab and "\r\n" becomes CR LF.
			try{
				//デリミター文字列を決定
				DELIMITER_ARGS = Regex.Unescape(this.comboBoxDelimiterItem.SelectedItem.ToString()) ;
			}
			catch{
				//例外→選択されていなかった場合（一つ目を選択する）→デリミター文字列を決定
				DELIMITER_ARGS = Regex.Unescape(this.comboBoxDelimiterItem.Items[0].ToString()) ;
			}

			try{
				//デリミター文字列を決定
				DELIMITER_LINE = Regex.Unescape(this.comboBoxDelimiterLine.SelectedItem.ToString()) ;
			}
			catch{
				//例外→選択されていなかった場合（一つ目を選択する）→デリミター文字列を決定
				DELIMITER_LINE = Regex.Unescape(this.comboBoxDelimiterLine.Items[0].ToString()) ;
			}

			//デリミター文字列を決定
			DELIMITER_BINARY = Regex.Unescape(this.textBoxBinary.Text) ;
		}
		//開始ボタン
		private void buttonServerStart_Click(object sender, System.EventArgs e)
		{
			this.StartServer () ;
		}
		//停止ボタン
		private void buttonServerStop_Click(object sender, System.EventArgs e)
		{
			this.StopServer () ;
		}
		//デリミター
		private void comboBoxDelimiterLine_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Reads Text rather than SelectedItem, and unescapes it the same way InitDelimiter
			// does.
			this.DELIMITER_LINE = Regex.Unescape(this.comboBoxDelimiterLine.Text) ;
		}
		private void comboBoxDelimiterItem_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			this.DELIMITER_ARGS = Regex.Unescape(this.comboBoxDelimiterItem.Text) ;
		}

		//自動起動
		private void checkBoxAutoStart_CheckedChanged(object sender, System.EventArgs e)
		{
		}

		//クライアントの取得：スレッドへの参照がほしいため
		public ClientThread GetClient(int cID){
			ClientThread client = null ;
			try{
				// The Hashtable indexer returns null for a missing key, so an unknown ID gives
				// null.
				client = (ClientThread)this.clientHolder[cID] ;
			}
			catch{}
			return client ;
		}

		//削除関数：クライアントスレッドから呼び出される，
		internal void RemoveClient(int clientID){
			// Frees the ID so Wait can reuse it; removing an absent ID does nothing.
			this.clientHolder.Remove (clientID) ;
		}

		//サーバー起動（GUI用メソッド）
		private void StartServer(){
			// The bind address is resolved first. Any parse failure is reported and returns before
			// the buttons or port are touched, so the server stays stopped.
			try{

				//ipアドレスの取得
				//ローカルホストですか？
				if(this.checkBoxLocalHost.Checked)
				{
					//ローカルホストです．
					//アドレス決定
					this.ipAddress = IPAddress.Parse(LOCAL_IP) ;
					//アイテムに登録されているか確認
					if(!this.comboBoxIP.Items.Contains(LOCAL_IP)){
						//されていない
						//登録する
						this.comboBoxIP.Items.Add(LOCAL_IP) ;
					}
					//コンボボックスからIPアドレスを選択状態にしておく
					this.comboBoxIP.SelectedItem = LOCAL_IP ;
				}
				else
				{
					//ローカルホストでない
					if(comboBoxIP.Text == "" || comboBoxIP.Text == TCPServer.LOCAL_IP){
						// When localhost is off and the entry is empty or the loopback address,
						// item 0 is used instead, which is the first address InitIP resolved.
						this.comboBoxIP.SelectedItem = this.comboBoxIP.Text = this.comboBoxIP.Items[0].ToString() ;
						this.ipAddress = IPAddress.Parse(this.comboBoxIP.SelectedItem.ToString()) ;
					}
					else
						this.ipAddress =  IPAddress.Parse(this.comboBoxIP.SelectedItem.ToString()) ;
				}
			}
			catch(Exception e){
				PrintError (e.Message) ;
				return  ;
			}

			//bottonをdisable
			this.buttonServerStart.Enabled = false ;

			//ポートを取得
			this.port = (int)this.numericUpDownPort.Value ;

			//区切り文字を初期化
			this.InitDelimiter();

			//サーバー起動
			if(this.Start ())
			{
				//サーバー起動に成功
				//bottonをenableに
				this.buttonServerStop.Enabled = true ;

				//GUIのenabled変更
				this.ChangeGUIEnabled (false) ;
			}
			else
			{
				//サーバー起動に失敗
				this.buttonServerStart.Enabled = true ;
			}
		}

		//サーバー停止（GUI用メソッド）
		private void StopServer(){
			this.Stop () ;


			//bottonをenableに
			this.buttonServerStop.Enabled = false ;
			this.buttonServerStart.Enabled = true ;

			//GUIのenabled変更
			this.ChangeGUIEnabled (true) ;
		}

		//GUI変更
		private void ChangeGUIEnabled(bool flag){
			//停止と開始のボタンは使わないし…
			this.comboBoxDelimiterItem.Enabled = flag ;
			this.comboBoxDelimiterLine.Enabled = flag ;

			//LocalHostかどうかで変更すると変な表示になるので…
			this.comboBoxIP.Enabled = flag ;
			this.numericUpDownPort.Enabled = flag ;

			this.checkBoxLocalHost.Enabled = flag ;
			this.checkBoxAutoStart.Enabled = flag ;

			this.checkBoxBinary.Enabled = flag ;
			this.textBoxBinary.Enabled = flag ;
		}

		//サーバー起動
		private void Start(int port){
			this.port = port ;
			this.Start() ;
		}
		
		//サーバー起動
		private bool Start(){
			try{
				// Binding happens here. A busy port or unusable address throws into the catch,
				// which reports it and returns false so StartServer re-enables the Start button.
				this.tcpListener = new TcpListener(ipAddress , port);
				this.tcpListener.Start() ;
				
				//待機スレッド起動
				Thread thread = new Thread (new ThreadStart(this.Wait)) ;
				// Hashtable.Add throws on a duplicate key, so a restart depends on CloseAllThreads
				// having cleared threadHolder.
				this.threadHolder.Add (0 , thread);	//スレッド登録
				thread.Start () ;

				PrintMessage("サーバーを開始しました．(IP:{0}, Port:{1})" , this.ipAddress , this.port) ;

				return true ;
			}
			catch(Exception e){
				PrintError("サーバーの開始に失敗しました．(IP:{0}, Port:{1})" , this.ipAddress , this.port) ;
				PrintError (e.Message) ;
				return false ;
			}
		}

		//サーバー停止
		private void Stop(){
			// Stop runs CloseAllThreads only when no other Stop is in progress.
			if( ! closing){
				this.closing = true ;

				//スレッドを総て停止
				this.CloseAllThreads () ;

				PrintMessage ("サーバーを停止しました．") ;
				this.closing = false ;
			}
		}

		//待機
		private void Wait(){
			ClientThread cc ;

			try{

				// The loop ends only by exception. Stopping the listener makes AcceptTcpClient
				// throw SocketException, which exits quietly. An Abort from CloseAllThreads is
				// caught and reset, so the thread simply returns.
				while(true){
					//クライアントからの接続受付TcpClient
					TcpClient tcpClient = this.tcpListener.AcceptTcpClient() ;


					//タイムアウト設定
					tcpClient.ReceiveTimeout = RECEIVE_TIMEOUT ;
					tcpClient.SendTimeout = SEND_TIMEOUT ;

					//クライアント数が最大値に達したか？
					if(clientHolder.Count < CLIENT_CNT_MAX)
					{
						//クライアントID選出（使用中のIDでないか？）
						while(this.clientHolder.Contains(clientID)){
							//最大値を超えていないか？
							if (clientID < CLIENT_ID_MAX)
								//additionの不可分化
								System.Threading.Interlocked.Increment(ref clientID);
							else
								clientID = 1;
						}

						//クライアントスレッド生成
						cc = new ClientThread (this, tcpClient , clientID);

						//クライアント登録
						lock(this){
							// The ID search above steps past taken IDs and wraps to 1 after
							// CLIENT_ID_MAX. For example, with IDs 1 to 3 taken and clientID at 1,
							// it tries 2 and 3 and settles on 4. The count check keeps fewer than
							// 10 clients registered, so a free ID among 1 to 10 always exists.
							this.clientHolder.Add (clientID , cc);
						}

						//接続メッセージ
						PrintMessage("クライアント({0})が接続しました．" , clientID) ;

						//時間調整
						System.Threading.Thread.Sleep(100) ;
					}
					else
					{
						//最大数に達しているので切断
						tcpClient.Close () ;
					}
				}
			} 
			catch (SocketException) 
			{
				//サーバー停止
			}
			catch(ThreadAbortException){
				//停止
				Thread.ResetAbort() ;
			}
			catch(Exception e){
				PrintError (e.Message) ;
			}
		}


		//スレッドから呼び出されるメソッド
		//送信用：引数の文字列配列を連結して，文字列にする
		internal string Join(string[] args){
			string message = "" ;
			try{
				// For example, args {"a","b"} with "," and CR LF gives "a,b\r\n". If an exception
				// occurs, such as null args, it is reported and an empty string is returned.
				message = string.Join(this.DELIMITER_ARGS, args) + this.DELIMITER_LINE;
			}
			catch(Exception e){
				PrintError (e.Message) ;
			}
			return message ;
		}

		//受信用
		internal string[] Split(string message){
			string[] args = null ; 
			try{
				// String.Split splits on each character of DELIMITER_ARGS separately, and the line
				// delimiter is not removed here. A null message is reported, and null is returned.
				args = message.Split (this.DELIMITER_ARGS.ToCharArray());
			}
			catch(Exception e){
				PrintError (e.Message) ;
			}
			return args ;
		}


		//ソケットにデータ送信
		public void WriteAllSockets(string[] args){
			// Holding lock(this) keeps Wait from adding a client during the loop. The Print
			// methods take the same lock, and because C# locks are re-entrant they can be called
			// from inside this loop on the same thread.
			lock(this){
				foreach (ClientThread cc in this.clientHolder.Values){
					cc.threadWriting = true ;
					cc.WriteSocket (args) ;
					cc.threadWriting = false ;
				}
			}
		}


		//すべてのスレッドを閉じる
		private void CloseAllThreads(){
			//ListnerCloseであ～る
			if(this.tcpListener != null){
				// Stopping the listener first unblocks AcceptTcpClient in Wait with an exception,
				// so no new clients arrive while the existing ones are disposed.
				this.tcpListener.Stop() ;
				this.tcpListener = null ;
			}
				
			//クライアントCloseで〜す
			try{
				foreach (ClientThread item in this.clientHolder.Values){
					try{
						// Each Dispose is wrapped so that one failing client does not stop the
						// rest; the outer catch swallows anything thrown by the enumeration
						// itself.
						item.Dispose() ;
					}
					catch{}
				}
			}
			catch{}
			//サーバースレッドCloseで〜す
			foreach (Thread item in this.threadHolder.Values){
				try{
					if(item.IsAlive)item.Abort() ;
				}
				catch{}
			}

			try{
				//ハッシュを消去する
				this.clientHolder.Clear() ;
				// Clearing both tables lets the next Start register key 0 again and restart ID
				// reuse from an empty table.
				this.threadHolder.Clear() ;
			}
			catch{}
		}
		
		//ReadHandlerの登録
		public void AddReadHandler(ReadHandler readHandler){
			// Each key is the count at the moment of adding, so handlers get keys 0, 1, 2 and so
			// on in registration order.
			this.readHandlerHolder.Add(this.readHandlerHolder.Count, readHandler) ;
		}
		
		
		//PrintError, PrintMessage, PrintDebugは前のメッセージフォームの代用
		//デリゲートを呼び出す
		public void PrintError(string m , params object[] args){
			// m is always treated as a format string, even when args is empty, so literal braces
			// in it must be doubled. The lock serialises messages from the accept thread and the
			// UI thread.
			lock(this){
				//エラー状態を知らせる：色指定など
				MessageEventArgs eventArgs = new MessageEventArgs(string.Format(m , args) , States.ERROR) ;
				if(this.messageHandler != null) 
					this.messageHandler(this , eventArgs) ;
			}
		}
		
		public void PrintMessage(string m , params object[] args){
			lock(this){
				//メッセージを知らせる
				MessageEventArgs eventArgs = new MessageEventArgs(string.Format(m , args)) ;
				if(this.messageHandler != null) 
					this.messageHandler(this , eventArgs) ;
			}
		}
		
		public void PrintDebug(string m , params object[] args){
			lock(this){
				//デバッグメッセージを知らせる
				MessageEventArgs eventArgs = new MessageEventArgs(string.Format(m , args) , States.DEBUG) ;
				if(this.messageHandler != null) 
					this.messageHandler(this , eventArgs) ;
			}
		}


		//このアプリの設定保存
		public void SaveSetting(){
			StreamWriter sw = null;
			//カレントパス
			string currentPath = Application.StartupPath + @"\"+ SETTING_FILE ;
			try{	//書き込み（UTF8）
				// The false argument overwrites the file. If the setting folder does not exist,
				// the exception is only reported and nothing is saved.
				sw = new StreamWriter (currentPath, false);
				// Line layout, read back in the same order by LoadSetting: port, localhost flag
				// and auto-start flag separated by tabs; field delimiter; line delimiter; binary
				// flag and escaped binary delimiter separated by a tab.
				sw.WriteLine ("{0}\t{1}\t{2}", this.numericUpDownPort.Value, this.checkBoxLocalHost.Checked, this.checkBoxAutoStart.Checked);
				try{
					sw.WriteLine ("{0}", this.comboBoxDelimiterItem.SelectedItem);
				}
				catch{
					sw.WriteLine ("{0}", this.comboBoxDelimiterItem.Items[0]);
				}
				try{
					sw.WriteLine ("{0}", this.comboBoxDelimiterLine.SelectedItem);
				}
				catch{
					sw.WriteLine ("{0}", this.comboBoxDelimiterLine.Items[0]);
				}
				// Regex.Escape here pairs with the Regex.Unescape in textBoxBinary_TextChanged, so
				// the delimiter survives a save and load unchanged.
				sw.WriteLine ("{0}\t{1}", this.checkBoxBinary.Checked, Regex.Escape(this.DELIMITER_BINARY));
			}catch (Exception e){
				PrintMessage (e.Message);
			}finally{
				if (sw != null){
					sw.Close ();
					sw = null;
				}
			}
		}

		//このアプリケーション設定管理
		public void LoadSetting(){
			StreamReader sr = null ;
			//カレントパス
			string currentPath = Application.StartupPath + @"\"+ SETTING_FILE ;
			string line = "" ;
			string[] args = null ;
			try{
				//ファイルが無い
				if(!File.Exists (currentPath)) return ;
				sr = new StreamReader(currentPath) ;
				
				//1行読む
				line = sr.ReadLine () ;

				//区切り文字．
				args = line.Split ("\t".ToCharArray()) ;

				// Assigning a value outside the up-down control's range throws, which skips every
				// later line of the file.
				this.numericUpDownPort.Value = int.Parse (args[0]);
				this.checkBoxLocalHost.Checked = bool.Parse (args[1]);
				this.checkBoxAutoStart.Checked = bool.Parse (args[2]);

				line = sr.ReadLine () ;

				// Only Text is restored here; InitDelimiter derives the delimiter strings
				// afterwards.
				this.comboBoxDelimiterItem.Text = line ;

				line = sr.ReadLine () ;

				this.comboBoxDelimiterLine.Text = line ;
				
				line = sr.ReadLine () ;

				args = line.Split ("\t".ToCharArray()) ;
				this.checkBoxBinary.Checked = bool.Parse (args[0]);
				// Setting Text raises textBoxBinary_TextChanged, which recomputes DELIMITER_BINARY
				// from it.
				this.textBoxBinary.Text = args[1];
			}
			catch(Exception e){
				PrintError (e.Message);
			}
			finally{
				if (sr != null){
					sr.Close ();
					sr = null;
				}
			}
		}

		#region バイナリ関係

		const string BOUNDARY = "----qwertyqwertyqwerty------";

		private void textBoxBinary_TextChanged(object sender, System.EventArgs e)
		{
			this.DELIMITER_BINARY = Regex.Unescape(this.textBoxBinary.Text) ;
		}

		#endregion

		/// <summary>
		/// Stop runs before SaveSetting, and both run before base.Dispose, because SaveSetting
		/// reads values from the child controls.
		/// </summary>
		protected override void Dispose(bool disposing){
			//サーバスレッド等が生きていたら殺す
			this.Stop () ;
			//設定を記憶
			this.SaveSetting () ;
			
			if(disposing && components != null){
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region コンポーネント デザイナで生成されたコード
		/// <summary>
		/// Designer layout. It wires the button clicks, delimiter combo changes and binary text
		/// change to the handlers above, sets the port default to 4321, and lists the delimiters as
		/// escaped text that Regex.Unescape later turns into control characters.
		/// </summary>
		private void InitializeComponent()
		{
			this.groupBoxServer = new System.Windows.Forms.GroupBox();
			this.comboBoxIP = new System.Windows.Forms.ComboBox();
			this.groupBoxBinary = new System.Windows.Forms.GroupBox();
			this.checkBoxBinary = new System.Windows.Forms.CheckBox();
			this.textBoxBinary = new System.Windows.Forms.TextBox();
			this.groupBoxSetting = new System.Windows.Forms.GroupBox();
			this.checkBoxAutoStart = new System.Windows.Forms.CheckBox();
			this.checkBoxLocalHost = new System.Windows.Forms.CheckBox();
			this.label16 = new System.Windows.Forms.Label();
			this.numericUpDownPort = new System.Windows.Forms.NumericUpDown();
			this.groupBoxDelimiter = new System.Windows.Forms.GroupBox();
			this.comboBoxDelimiterItem = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.comboBoxDelimiterLine = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label13 = new System.Windows.Forms.Label();
			this.buttonServerStop = new System.Windows.Forms.Button();
			this.buttonServerStart = new System.Windows.Forms.Button();
			this.groupBoxServer.SuspendLayout();
			this.groupBoxBinary.SuspendLayout();
			this.groupBoxSetting.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownPort)).BeginInit();
			this.groupBoxDelimiter.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBoxServer
			// 
			this.groupBoxServer.Controls.Add(this.comboBoxIP);
			this.groupBoxServer.Controls.Add(this.groupBoxBinary);
			this.groupBoxServer.Controls.Add(this.groupBoxSetting);
			this.groupBoxServer.Controls.Add(this.label16);
			this.groupBoxServer.Controls.Add(this.numericUpDownPort);
			this.groupBoxServer.Controls.Add(this.groupBoxDelimiter);
			this.groupBoxServer.Controls.Add(this.label13);
			this.groupBoxServer.Controls.Add(this.buttonServerStop);
			this.groupBoxServer.Controls.Add(this.buttonServerStart);
			this.groupBoxServer.Location = new System.Drawing.Point(3, 3);
			this.groupBoxServer.Name = "groupBoxServer";
			this.groupBoxServer.Size = new System.Drawing.Size(321, 142);
			this.groupBoxServer.TabIndex = 2;
			this.groupBoxServer.TabStop = false;
			this.groupBoxServer.Text = "サーバー";
			// 
			// comboBoxIP
			// 
			this.comboBoxIP.FormattingEnabled = true;
			this.comboBoxIP.Location = new System.Drawing.Point(102, 22);
			this.comboBoxIP.Name = "comboBoxIP";
			this.comboBoxIP.Size = new System.Drawing.Size(107, 20);
			this.comboBoxIP.TabIndex = 51;
			// 
			// groupBoxBinary
			// 
			this.groupBoxBinary.Controls.Add(this.checkBoxBinary);
			this.groupBoxBinary.Controls.Add(this.textBoxBinary);
			this.groupBoxBinary.Location = new System.Drawing.Point(135, 80);
			this.groupBoxBinary.Name = "groupBoxBinary";
			this.groupBoxBinary.Size = new System.Drawing.Size(175, 58);
			this.groupBoxBinary.TabIndex = 50;
			this.groupBoxBinary.TabStop = false;
			this.groupBoxBinary.Text = "バイナリモード";
			// 
			// checkBoxBinary
			// 
			this.checkBoxBinary.AutoSize = true;
			this.checkBoxBinary.Location = new System.Drawing.Point(6, 15);
			this.checkBoxBinary.Name = "checkBoxBinary";
			this.checkBoxBinary.Size = new System.Drawing.Size(143, 16);
			this.checkBoxBinary.TabIndex = 1;
			this.checkBoxBinary.Text = "以下のデリミタで移行する";
			this.checkBoxBinary.UseVisualStyleBackColor = true;
			// 
			// textBoxBinary
			// 
			this.textBoxBinary.Location = new System.Drawing.Point(15, 35);
			this.textBoxBinary.Name = "textBoxBinary";
			this.textBoxBinary.Size = new System.Drawing.Size(152, 19);
			this.textBoxBinary.TabIndex = 0;
			this.textBoxBinary.TextChanged += new System.EventHandler(this.textBoxBinary_TextChanged);
			// 
			// groupBoxSetting
			// 
			this.groupBoxSetting.Controls.Add(this.checkBoxAutoStart);
			this.groupBoxSetting.Controls.Add(this.checkBoxLocalHost);
			this.groupBoxSetting.Location = new System.Drawing.Point(8, 80);
			this.groupBoxSetting.Name = "groupBoxSetting";
			this.groupBoxSetting.Size = new System.Drawing.Size(121, 58);
			this.groupBoxSetting.TabIndex = 49;
			this.groupBoxSetting.TabStop = false;
			this.groupBoxSetting.Text = "設定";
			// 
			// checkBoxAutoStart
			// 
			this.checkBoxAutoStart.Location = new System.Drawing.Point(6, 35);
			this.checkBoxAutoStart.Name = "checkBoxAutoStart";
			this.checkBoxAutoStart.Size = new System.Drawing.Size(97, 18);
			this.checkBoxAutoStart.TabIndex = 46;
			this.checkBoxAutoStart.Text = "自動的に起動";
			// 
			// checkBoxLocalHost
			// 
			this.checkBoxLocalHost.Location = new System.Drawing.Point(6, 15);
			this.checkBoxLocalHost.Name = "checkBoxLocalHost";
			this.checkBoxLocalHost.Size = new System.Drawing.Size(105, 18);
			this.checkBoxLocalHost.TabIndex = 42;
			this.checkBoxLocalHost.Text = "localhostで利用";
			// 
			// label16
			// 
			this.label16.Location = new System.Drawing.Point(63, 26);
			this.label16.Name = "label16";
			this.label16.Size = new System.Drawing.Size(24, 16);
			this.label16.TabIndex = 40;
			this.label16.Text = "IP:";
			// 
			// numericUpDownPort
			// 
			this.numericUpDownPort.Location = new System.Drawing.Point(102, 48);
			this.numericUpDownPort.Maximum = new decimal(new int[] {
																	 65536,
																	 0,
																	 0,
																	 0});
			this.numericUpDownPort.Name = "numericUpDownPort";
			this.numericUpDownPort.Size = new System.Drawing.Size(48, 19);
			this.numericUpDownPort.TabIndex = 4;
			this.numericUpDownPort.Value = new decimal(new int[] {
																   4321,
																   0,
																   0,
																   0});
			// 
			// groupBoxDelimiter
			// 
			this.groupBoxDelimiter.Controls.Add(this.comboBoxDelimiterItem);
			this.groupBoxDelimiter.Controls.Add(this.label1);
			this.groupBoxDelimiter.Controls.Add(this.comboBoxDelimiterLine);
			this.groupBoxDelimiter.Controls.Add(this.label2);
			this.groupBoxDelimiter.Location = new System.Drawing.Point(215, 11);
			this.groupBoxDelimiter.Name = "groupBoxDelimiter";
			this.groupBoxDelimiter.Size = new System.Drawing.Size(93, 67);
			this.groupBoxDelimiter.TabIndex = 46;
			this.groupBoxDelimiter.TabStop = false;
			this.groupBoxDelimiter.Text = "デリミタ";
			// 
			// comboBoxDelimiterItem
			// 
			this.comboBoxDelimiterItem.Items.AddRange(new object[] {
																	   ",",
																	   "\\t"});
			this.comboBoxDelimiterItem.Location = new System.Drawing.Point(43, 16);
			this.comboBoxDelimiterItem.Name = "comboBoxDelimiterItem";
			this.comboBoxDelimiterItem.Size = new System.Drawing.Size(42, 20);
			this.comboBoxDelimiterItem.TabIndex = 44;
			this.comboBoxDelimiterItem.Text = ",";
			this.comboBoxDelimiterItem.SelectedIndexChanged += new System.EventHandler(this.comboBoxDelimiterItem_SelectedIndexChanged);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(6, 45);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(25, 12);
			this.label1.TabIndex = 43;
			this.label1.Text = "(行)";
			// 
			// comboBoxDelimiterLine
			// 
			this.comboBoxDelimiterLine.Items.AddRange(new object[] {
																	   "\\r\\n",
																	   "\\r",
																	   "\\n",
																	   "\\0"});
			this.comboBoxDelimiterLine.Location = new System.Drawing.Point(38, 41);
			this.comboBoxDelimiterLine.Name = "comboBoxDelimiterLine";
			this.comboBoxDelimiterLine.Size = new System.Drawing.Size(48, 20);
			this.comboBoxDelimiterLine.TabIndex = 5;
			this.comboBoxDelimiterLine.Text = "\\r\\n";
			this.comboBoxDelimiterLine.SelectedIndexChanged += new System.EventHandler(this.comboBoxDelimiterLine_SelectedIndexChanged);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(4, 21);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(37, 12);
			this.label2.TabIndex = 45;
			this.label2.Text = "(項目)";
			// 
			// label13
			// 
			this.label13.Location = new System.Drawing.Point(60, 50);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(40, 16);
			this.label13.TabIndex = 37;
			this.label13.Text = "ポート:";
			// 
			// buttonServerStop
			// 
			this.buttonServerStop.Enabled = false;
			this.buttonServerStop.Location = new System.Drawing.Point(6, 47);
			this.buttonServerStop.Name = "buttonServerStop";
			this.buttonServerStop.Size = new System.Drawing.Size(48, 24);
			this.buttonServerStop.TabIndex = 2;
			this.buttonServerStop.Text = "停止";
			this.buttonServerStop.Click += new System.EventHandler(this.buttonServerStop_Click);
			// 
			// buttonServerStart
			// 
			this.buttonServerStart.Location = new System.Drawing.Point(6, 18);
			this.buttonServerStart.Name = "buttonServerStart";
			this.buttonServerStart.Size = new System.Drawing.Size(48, 23);
			this.buttonServerStart.TabIndex = 1;
			this.buttonServerStart.Text = "開始";
			this.buttonServerStart.Click += new System.EventHandler(this.buttonServerStart_Click);
			// 
			// TCPServer
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.Controls.Add(this.groupBoxServer);
			this.Name = "TCPServer";
			this.Size = new System.Drawing.Size(330, 148);
			this.groupBoxServer.ResumeLayout(false);
			this.groupBoxBinary.ResumeLayout(false);
			this.groupBoxBinary.PerformLayout();
			this.groupBoxSetting.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownPort)).EndInit();
			this.groupBoxDelimiter.ResumeLayout(false);
			this.groupBoxDelimiter.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
