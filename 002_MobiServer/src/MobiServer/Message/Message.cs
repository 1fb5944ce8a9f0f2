/*
 * A user control that shows server messages in a read-only rich text box, colouring errors red and
 * hiding debug messages unless its debug box is checked. Messages may arrive from any thread and
 * are handed to the GUI thread first. The debug setting is read from a text file under the startup
 * path when the control is created and written back when it is disposed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace MobiServer
{
	/// <summary>
	/// Message メッセージ表示パネル
	/// </summary>
	public class Message : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.GroupBox groupBoxMessage;
		private System.Windows.Forms.RichTextBox richTextBoxMessage;
		private System.Windows.Forms.CheckBox checkBoxDebug;

		/// <summary>
		/// Relative to Application.StartupPath; the file holds one line, the debug flag as True or
		/// False.
		/// </summary>
		const string SETTING_FILE = @"setting\setting_message.txt" ;

		//コンストラクタ
		public Message()
		{
			// この呼び出しはデザイナのために必要です。
			InitializeComponent();

			this.LoadSetting ();
		}

		//メッセージ表示：クライアントスレッドからも呼ばれる
		public void OnMessageEvent(object sender, MobiServer.MessageEventArgs e){
			//GUIスレッドに任せる
			if(this.InvokeRequired){
				// Re-enters this same method on the GUI thread; BeginInvoke returns without
				// waiting, so a client thread is not held up by the display.
				this.BeginInvoke (new MobiServer.MessageHandler(this.OnMessageEvent) , sender , e) ;
				return ;
			}
			//デバッグ表示のときだけデバッグメッセージを出す
			if(e.State == States.DEBUG && ! this.checkBoxDebug.Checked) return ;

			// Moving the caret to the end before setting SelectionColor makes the colour apply to
			// the text appended next.
			this.richTextBoxMessage.SelectionStart = this.richTextBoxMessage.TextLength ;
			//エラーは赤
			this.richTextBoxMessage.SelectionColor = (e.State == States.ERROR) ? Color.Red : this.richTextBoxMessage.ForeColor ;
			this.richTextBoxMessage.AppendText (e.Message + "\n") ;
			//最新を表示
			this.richTextBoxMessage.ScrollToCaret () ;
		}

		//設定保存
		public void SaveSetting(){
			//カレントパス
			string currentPath = Application.StartupPath + @"\"+ SETTING_FILE ;
			try{
				using(StreamWriter sw = new StreamWriter (currentPath, false)){
					sw.WriteLine ("{0}", this.checkBoxDebug.Checked);
				}
			}
			catch(Exception e){
				this.OnMessageEvent (this, new MessageEventArgs (e.Message, States.ERROR));
			}
		}

		//設定読み込み
		public void LoadSetting(){
			//カレントパス
			string currentPath = Application.StartupPath + @"\"+ SETTING_FILE ;
			try{
				//ファイルが無い
				if(!File.Exists (currentPath)) return ;
				using(StreamReader sr = new StreamReader(currentPath)){
					// A read or parse failure is shown as an error and leaves the box unchanged.
					this.checkBoxDebug.Checked = bool.Parse (sr.ReadLine ());
				}
			}
			catch(Exception e){
				this.OnMessageEvent (this, new MessageEventArgs (e.Message, States.ERROR));
			}
		}

		protected override void Dispose(bool disposing){
			//設定を記憶
			this.SaveSetting () ;
			base.Dispose(disposing);
		}

		#region コンポーネント デザイナで生成されたコード
		private void InitializeComponent()
		{
			this.groupBoxMessage = new System.Windows.Forms.GroupBox();
			this.richTextBoxMessage = new System.Windows.Forms.RichTextBox();
			this.checkBoxDebug = new System.Windows.Forms.CheckBox();
			this.groupBoxMessage.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBoxMessage
			// 
			this.groupBoxMessage.Controls.Add(this.richTextBoxMessage);
			this.groupBoxMessage.Controls.Add(this.checkBoxDebug);
			this.groupBoxMessage.Location = new System.Drawing.Point(3, 3);
			this.groupBoxMessage.Name = "groupBoxMessage";
			this.groupBoxMessage.Size = new System.Drawing.Size(306, 108);
			this.groupBoxMessage.TabIndex = 0;
			this.groupBoxMessage.TabStop = false;
			this.groupBoxMessage.Text = "メッセージ";
			// 
			// richTextBoxMessage
			// 
			this.richTextBoxMessage.Location = new System.Drawing.Point(6, 15);
			this.richTextBoxMessage.Name = "richTextBoxMessage";
			this.richTextBoxMessage.ReadOnly = true;
			this.richTextBoxMessage.Size = new System.Drawing.Size(294, 68);
			this.richTextBoxMessage.TabIndex = 0;
			this.richTextBoxMessage.Text = "";
			// 
			// checkBoxDebug
			// 
			this.checkBoxDebug.Location = new System.Drawing.Point(6, 86);
			this.checkBoxDebug.Name = "checkBoxDebug";
			this.checkBoxDebug.Size = new System.Drawing.Size(97, 18);
			this.checkBoxDebug.TabIndex = 1;
			this.checkBoxDebug.Text = "デバッグ表示";
			// 
			// Message
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.Controls.Add(this.groupBoxMessage);
			this.Name = "Message";
			this.Size = new System.Drawing.Size(312, 114);
			this.groupBoxMessage.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
