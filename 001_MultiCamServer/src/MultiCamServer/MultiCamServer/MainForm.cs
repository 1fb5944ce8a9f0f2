/*
 * A Windows Forms window runs a TCP camera server. Clients register with an "id" message that
 * carries a camera number, and the capture button sends every socket a "capture" command with a
 * future timestamp. Socket reads are passed to the UI thread, where returned images go into a
 * table keyed by timestamp and camera number and are counted against the rows in the client list.
 * When the count reaches the row count, the form re-enables its controls, shows an image and
 * writes JPEG files. The combo box picks a timestamp and the track bar picks a camera number;
 * together they select which stored image is displayed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Net;
using System.Net.Sockets;


using MobiServer;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;

namespace MultiCamServer {
    public class MainForm : Form {
        private IContainer components;
        private MobiServer.Message messageControl;
        private GroupBox groupBoxClient;
        private ListView listViewClient;
        private Button buttonCapture;
        private ColumnHeader columnHeaderIP;
        private ColumnHeader columnHeaderPort;
        private ColumnHeader columnHeaderCID;
        private Label label1;
        private NumericUpDown numericUpDownCaptureDelay;
        private RadioButton radioButtonCaptureOnce;
        private Label label2;
        private NumericUpDown numericUpDownCaptureMinute;
        private NumericUpDown numericUpDownCaptureHour;
        private RadioButton radioButtonCaptureInterval;
        private Label label3;
        private GroupBox groupBoxCapture;
        private GroupBox groupBox1;
        private PictureBox pictureBoxCapture;
        private TrackBar trackBarCapture;
        private TCPServer serverControl;
        private ComboBox comboBoxCaptureHeader;
        private ColumnHeader columnHeaderCameraID;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel toolStripStatusLabel1;
        private ToolStripProgressBar toolStripProgressBar1;

        /// <summary>
        /// Receives the PrintError, PrintMessage and PrintDebug events; the constructor connects it
        /// to the message control.
        /// </summary>
        private MessageHandler messageHandler = null;
        private WriteHandler serverWriteHandler = null;
        /// <summary>
        /// Timestamp string made by DateTime.ToString in StartCapture. It is the key prefix for the
        /// current capture and is parsed back into a DateTime when saving.
        /// </summary>
        private string currentCaptureHeader = "";
        /// <summary>
        /// Maps "header_cameraID" to a Bitmap, so header H and camera 3 give "H_3". Only the first
        /// image stored for a key is kept.
        /// </summary>
        private Hashtable captureImageHolder = new Hashtable();
        /// <summary>
        /// Goes up on every id message, including a repeated camera ID, and down on every
        /// disconnect.
        /// </summary>
        private int clientCnt = 0;
        /// <summary>
        /// Number of images received since the last capture started; it is compared with the number
        /// of client list rows.
        /// </summary>
        private int captureCnt = 0;

        /// <summary>
        /// Subfolder under Application.StartupPath where SaveCurrentImages writes its files.
        /// </summary>
        private string CAPTURE_DIRECTORY = "capture";

        /// <summary>
        /// The server control is disposed even when disposing is false, and before the designer
        /// components.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (serverControl != null) {
                serverControl.Dispose();
            }
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            ListViewGroup group = new System.Windows.Forms.ListViewGroup("IP", System.Windows.Forms.HorizontalAlignment.Left);
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.groupBoxClient = new System.Windows.Forms.GroupBox();
            this.groupBoxCapture = new System.Windows.Forms.GroupBox();
            this.label3 = new System.Windows.Forms.Label();
            this.radioButtonCaptureOnce = new System.Windows.Forms.RadioButton();
            this.label2 = new System.Windows.Forms.Label();
            this.buttonCapture = new System.Windows.Forms.Button();
            this.numericUpDownCaptureMinute = new System.Windows.Forms.NumericUpDown();
            this.numericUpDownCaptureDelay = new System.Windows.Forms.NumericUpDown();
            this.numericUpDownCaptureHour = new System.Windows.Forms.NumericUpDown();
            this.label1 = new System.Windows.Forms.Label();
            this.radioButtonCaptureInterval = new System.Windows.Forms.RadioButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.comboBoxCaptureHeader = new System.Windows.Forms.ComboBox();
            this.trackBarCapture = new System.Windows.Forms.TrackBar();
            this.pictureBoxCapture = new System.Windows.Forms.PictureBox();
            this.listViewClient = new System.Windows.Forms.ListView();
            this.columnHeaderCID = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderCameraID = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderIP = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderPort = new System.Windows.Forms.ColumnHeader();
            this.messageControl = new MobiServer.Message();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripProgressBar1 = new System.Windows.Forms.ToolStripProgressBar();
            this.serverControl = new MobiServer.TCPServer();
            this.groupBoxClient.SuspendLayout();
            this.groupBoxCapture.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownCaptureMinute)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownCaptureDelay)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownCaptureHour)).BeginInit();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarCapture)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxCapture)).BeginInit();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBoxClient
            // 
            this.groupBoxClient.Controls.Add(this.groupBoxCapture);
            this.groupBoxClient.Controls.Add(this.groupBox1);
            this.groupBoxClient.Controls.Add(this.listViewClient);
            this.groupBoxClient.Location = new System.Drawing.Point(12, 171);
            this.groupBoxClient.Name = "groupBoxClient";
            this.groupBoxClient.Size = new System.Drawing.Size(689, 321);
            this.groupBoxClient.TabIndex = 2;
            this.groupBoxClient.TabStop = false;
            this.groupBoxClient.Text = "クライアント";
            // 
            // groupBoxCapture
            // 
            this.groupBoxCapture.Controls.Add(this.label3);
            this.groupBoxCapture.Controls.Add(this.radioButtonCaptureOnce);
            this.groupBoxCapture.Controls.Add(this.label2);
            this.groupBoxCapture.Controls.Add(this.buttonCapture);
            this.groupBoxCapture.Controls.Add(this.numericUpDownCaptureMinute);
            this.groupBoxCapture.Controls.Add(this.numericUpDownCaptureDelay);
            this.groupBoxCapture.Controls.Add(this.numericUpDownCaptureHour);
            this.groupBoxCapture.Controls.Add(this.label1);
            this.groupBoxCapture.Controls.Add(this.radioButtonCaptureInterval);
            this.groupBoxCapture.Location = new System.Drawing.Point(13, 18);
            this.groupBoxCapture.Name = "groupBoxCapture";
            this.groupBoxCapture.Size = new System.Drawing.Size(273, 81);
            this.groupBoxCapture.TabIndex = 3;
            this.groupBoxCapture.TabStop = false;
            this.groupBoxCapture.Text = "撮影";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(231, 55);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(29, 12);
            this.label3.TabIndex = 12;
            this.label3.Text = "分毎";
            // 
            // radioButtonCaptureOnce
            // 
            this.radioButtonCaptureOnce.AutoSize = true;
            this.radioButtonCaptureOnce.Checked = true;
            this.radioButtonCaptureOnce.Location = new System.Drawing.Point(100, 22);
            this.radioButtonCaptureOnce.Name = "radioButtonCaptureOnce";
            this.radioButtonCaptureOnce.Size = new System.Drawing.Size(71, 16);
            this.radioButtonCaptureOnce.TabIndex = 6;
            this.radioButtonCaptureOnce.TabStop = true;
            this.radioButtonCaptureOnce.Text = "通常撮影";
            this.radioButtonCaptureOnce.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(148, 55);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(29, 12);
            this.label2.TabIndex = 11;
            this.label2.Text = "時間";
            // 
            // buttonCapture
            // 
            this.buttonCapture.Location = new System.Drawing.Point(17, 19);
            this.buttonCapture.Name = "buttonCapture";
            this.buttonCapture.Size = new System.Drawing.Size(58, 23);
            this.buttonCapture.TabIndex = 1;
            this.buttonCapture.Text = "撮影";
            this.buttonCapture.UseVisualStyleBackColor = true;
            this.buttonCapture.Click += new System.EventHandler(this.buttonCapture_Click);
            // 
            // numericUpDownCaptureMinute
            // 
            this.numericUpDownCaptureMinute.Enabled = false;
            this.numericUpDownCaptureMinute.Location = new System.Drawing.Point(180, 51);
            this.numericUpDownCaptureMinute.Maximum = new decimal(new int[] {
            59,
            0,
            0,
            0});
            this.numericUpDownCaptureMinute.Name = "numericUpDownCaptureMinute";
            this.numericUpDownCaptureMinute.Size = new System.Drawing.Size(45, 19);
            this.numericUpDownCaptureMinute.TabIndex = 10;
            // 
            // numericUpDownCaptureDelay
            // 
            this.numericUpDownCaptureDelay.Location = new System.Drawing.Point(179, 21);
            this.numericUpDownCaptureDelay.Maximum = new decimal(new int[] {
            600,
            0,
            0,
            0});
            this.numericUpDownCaptureDelay.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownCaptureDelay.Name = "numericUpDownCaptureDelay";
            this.numericUpDownCaptureDelay.Size = new System.Drawing.Size(45, 19);
            this.numericUpDownCaptureDelay.TabIndex = 3;
            this.numericUpDownCaptureDelay.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownCaptureDelay.ValueChanged += new System.EventHandler(this.numericUpDownCaptureDelay_ValueChanged);
            // 
            // numericUpDownCaptureHour
            // 
            this.numericUpDownCaptureHour.Enabled = false;
            this.numericUpDownCaptureHour.Location = new System.Drawing.Point(97, 51);
            this.numericUpDownCaptureHour.Maximum = new decimal(new int[] {
            24,
            0,
            0,
            0});
            this.numericUpDownCaptureHour.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownCaptureHour.Name = "numericUpDownCaptureHour";
            this.numericUpDownCaptureHour.Size = new System.Drawing.Size(45, 19);
            this.numericUpDownCaptureHour.TabIndex = 9;
            this.numericUpDownCaptureHour.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(230, 24);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(29, 12);
            this.label1.TabIndex = 4;
            this.label1.Text = "秒後";
            // 
            // radioButtonCaptureInterval
            // 
            this.radioButtonCaptureInterval.AutoSize = true;
            this.radioButtonCaptureInterval.Enabled = false;
            this.radioButtonCaptureInterval.Location = new System.Drawing.Point(18, 51);
            this.radioButtonCaptureInterval.Name = "radioButtonCaptureInterval";
            this.radioButtonCaptureInterval.Size = new System.Drawing.Size(71, 16);
            this.radioButtonCaptureInterval.TabIndex = 8;
            this.radioButtonCaptureInterval.Text = "定刻撮影";
            this.radioButtonCaptureInterval.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.comboBoxCaptureHeader);
            this.groupBox1.Controls.Add(this.trackBarCapture);
            this.groupBox1.Controls.Add(this.pictureBoxCapture);
            this.groupBox1.Location = new System.Drawing.Point(343, 18);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(337, 292);
            this.groupBox1.TabIndex = 3;
            this.groupBox1.TabStop = false;
            // 
            // comboBoxCaptureHeader
            // 
            this.comboBoxCaptureHeader.Enabled = false;
            this.comboBoxCaptureHeader.FormattingEnabled = true;
            this.comboBoxCaptureHeader.Location = new System.Drawing.Point(13, 266);
            this.comboBoxCaptureHeader.Name = "comboBoxCaptureHeader";
            this.comboBoxCaptureHeader.Size = new System.Drawing.Size(121, 20);
            this.comboBoxCaptureHeader.TabIndex = 1;
            this.comboBoxCaptureHeader.SelectedIndexChanged += new System.EventHandler(this.comboBoxCaptureHeader_SelectedIndexChanged);
            // 
            // trackBarCapture
            // 
            this.trackBarCapture.Enabled = false;
            this.trackBarCapture.Location = new System.Drawing.Point(157, 264);
            this.trackBarCapture.Maximum = 8;
            this.trackBarCapture.Name = "trackBarCapture";
            this.trackBarCapture.Size = new System.Drawing.Size(176, 45);
            this.trackBarCapture.TabIndex = 0;
            this.trackBarCapture.Value = 1;
            this.trackBarCapture.ValueChanged += new System.EventHandler(this.trackBarCapture_ValueChanged);
            this.trackBarCapture.Scroll += new System.EventHandler(this.trackBarCapture_Scroll);
            // 
            // pictureBoxCapture
            // 
            this.pictureBoxCapture.BackColor = System.Drawing.SystemColors.ControlLight;
            this.pictureBoxCapture.Location = new System.Drawing.Point(13, 18);
            this.pictureBoxCapture.Name = "pictureBoxCapture";
            this.pictureBoxCapture.Size = new System.Drawing.Size(320, 240);
            this.pictureBoxCapture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBoxCapture.TabIndex = 0;
            this.pictureBoxCapture.TabStop = false;
            // 
            // listViewClient
            // 
            this.listViewClient.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderCID,
            this.columnHeaderCameraID,
            this.columnHeaderIP,
            this.columnHeaderPort});
            group.Header = "IP";
            group.Name = "listViewGroupIP";
            this.listViewClient.Groups.AddRange(new System.Windows.Forms.ListViewGroup[] {
            group});
            this.listViewClient.Location = new System.Drawing.Point(13, 115);
            this.listViewClient.Name = "listViewClient";
            this.listViewClient.Size = new System.Drawing.Size(324, 195);
            this.listViewClient.TabIndex = 0;
            this.listViewClient.UseCompatibleStateImageBehavior = false;
            this.listViewClient.View = System.Windows.Forms.View.Details;
            // 
            // columnHeaderCID
            // 
            this.columnHeaderCID.Text = "Client ID";
            // 
            // columnHeaderCameraID
            // 
            this.columnHeaderCameraID.Text = "Camera ID";
            this.columnHeaderCameraID.Width = 70;
            // 
            // columnHeaderIP
            // 
            this.columnHeaderIP.Text = "IP";
            this.columnHeaderIP.Width = 129;
            // 
            // columnHeaderPort
            // 
            this.columnHeaderPort.Text = "Port";
            // 
            // messageControl
            // 
            this.messageControl.Location = new System.Drawing.Point(348, 12);
            this.messageControl.Name = "messageControl";
            this.messageControl.Size = new System.Drawing.Size(312, 114);
            this.messageControl.TabIndex = 0;
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1,
            this.toolStripProgressBar1});
            this.statusStrip1.Location = new System.Drawing.Point(0, 497);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(708, 22);
            this.statusStrip1.SizingGrip = false;
            this.statusStrip1.TabIndex = 3;
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(0, 17);
            // 
            // toolStripProgressBar1
            // 
            this.toolStripProgressBar1.Name = "toolStripProgressBar1";
            this.toolStripProgressBar1.Size = new System.Drawing.Size(100, 16);
            // 
            // serverControl
            // 
            this.serverControl.Location = new System.Drawing.Point(12, 12);
            this.serverControl.Name = "serverControl";
            this.serverControl.Size = new System.Drawing.Size(330, 153);
            this.serverControl.TabIndex = 1;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(708, 519);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.serverControl);
            this.Controls.Add(this.groupBoxClient);
            this.Controls.Add(this.messageControl);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MainForm";
            this.Text = "MultiCam Server";
            this.groupBoxClient.ResumeLayout(false);
            this.groupBoxCapture.ResumeLayout(false);
            this.groupBoxCapture.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownCaptureMinute)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownCaptureDelay)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownCaptureHour)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarCapture)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxCapture)).EndInit();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        public MainForm() {
            this.components = null;
            this.InitializeComponent();            
            // This turns off the WinForms cross-thread check for the whole process; socket reads
            // still pass to the UI thread through BeginInvoke.
            System.Windows.Forms.Control.CheckForIllegalCrossThreadCalls = false;


            this.messageHandler += new MobiServer.MessageHandler(this.messageControl.OnMessageEvent);
            this.serverControl.messageHandler += new MobiServer.MessageHandler(this.messageControl.OnMessageEvent);
            this.serverWriteHandler += new MobiServer.WriteHandler(this.serverControl.OnServerWriteEvent);
            // Every socket read reaches this form through OnServerReadEvent.
            this.serverControl.AddReadHandler(new MobiServer.ReadHandler(this.OnServerReadEvent));
    
        }
        /// <summary>
        /// Handles three cases in order: image bytes, text arguments, and otherwise a change in
        /// connection state.
        /// </summary>
        public void OnServerReadEvent(object sender, MobiServer.ServerEventArgs e) {
            if (this.InvokeRequired) { // ソケットのスレッドから来たらUIスレッドで処理する
                // BeginInvoke queues the call and returns at once, so the socket thread is not
                // blocked.
                this.BeginInvoke(new MobiServer.ReadHandler(this.OnServerReadEvent), sender, e);
                return;
            }
            // The Print methods also lock this. Monitor locks are re-entrant, so calling them from
            // inside this block does not deadlock.
            lock (this) {
                try {

                    if (e.Bytes != null) {
                        Bitmap bmp = (Bitmap)ByteArrayToImage(e.Bytes);
                        // The camera ID comes from the row whose client ID matches the sender. If
                        // no row matches, id stays 0 and the image is filed under camera 0.
                        int id = 0;                    
                        foreach (ListViewItem lv in listViewClient.Items) {
                            if (lv.SubItems[0].Text == e.ClientID.ToString()) {
                                id = int.Parse(lv.SubItems[1].Text);
                            }
                        }

                        string imgName = string.Format("{0}_{1}", currentCaptureHeader, id);
                        // A second image for the same key is dropped, but it still counts toward
                        // captureCnt.
                        if (!captureImageHolder.Contains(imgName)) {
                            captureImageHolder.Add(imgName, bmp);
                        }

                        this.captureCnt++;
                        this.PrintDebug(e.ClientID.ToString());
                        
                        toolStripProgressBar1.PerformStep(); // 進捗表示
                        // DoEvents lets the progress bar repaint before the rest of the handler
                        // runs.
                        Application.DoEvents();

                        if (captureCnt >= listViewClient.Items.Count) { // カメラ数分の画像を受け取って居たら
                            buttonCapture.Enabled = true;
                            captureCnt = 0;
                            trackBarCapture.Enabled = true;
                            comboBoxCaptureHeader.Enabled = true;

                            // Two assignments make sure ValueChanged fires and shows camera 0.
                            // When Maximum is 0, neither assignment changes the value.
                            trackBarCapture.Value = trackBarCapture.Maximum; // 最新の撮影を表示
                            trackBarCapture.Value = 0; // 0の値でないとイベント発生しない
                            Application.DoEvents();

                            SaveCurrentImages(); // 今回撮影した画像を保存する
                           
                        }
                    } else if (e.Args != null) {
                        // The match is case-insensitive and looks anywhere in the first argument.
                        // A non-numeric Args[1] throws and lands in the catch below.
                        if (Regex.Match(e.Args[0], "id", RegexOptions.IgnoreCase).Success) {
                            int cid = e.ClientID;
                            int camID = int.Parse(e.Args[1]);
                            IPEndPoint ipe = null;
                            ClientThread ct = this.serverControl.GetClient(cid);
                            // Any failure here leaves ipe null, and the row then gets an empty IP
                            // and port.
                            try { ipe = (IPEndPoint)ct.RemoteEndPoint; } catch {}
                            
                            bool isInserted = false;
                            // The loop does not break, so every row with this camera ID is
                            // replaced with the new client's details.
                            for (int i = 0; i < listViewClient.Items.Count; i++ ) {
                                string cameraID = listViewClient.Items[i].SubItems[1].Text;
                                this.PrintDebug("{0},{1}", cameraID, camID);
                                if (cameraID == camID.ToString()) {
                                    // すでに存在するCameraIDだったら
                                    if (ipe != null) {
                                        ListViewItem item = new ListViewItem(
                                            new string[] { cid.ToString(), camID.ToString(), ipe.Address.ToString(), ipe.Port.ToString() }
                                        );
                                        listViewClient.Items[i] = item;
                                    } else {
                                        ListViewItem item = new ListViewItem(
                                            new string[] { cid.ToString(), camID.ToString(), "", "" }
                                        );
                                        listViewClient.Items[i] = item;
                                    }
                                    isInserted = true;
                                }
                            }
                            
                            // A camera ID that is not in the list yet gets a new row.
                            if (!isInserted) {
                                if (ipe != null) {
                                    ListViewItem item = new ListViewItem(
                                        new string[] { cid.ToString(), camID.ToString(), ipe.Address.ToString(), ipe.Port.ToString() }
                                    );
                                    listViewClient.Items.Add(item);
                                } else {
                                    ListViewItem item = new ListViewItem(
                                        new string[] { cid.ToString(), camID.ToString(), "", "" }
                                    );
                                    listViewClient.Items.Add(item);
                                }
                            }
                            

                            clientCnt++;
                        }
                    } else {
                        // A connection alone adds no row; rows appear only after an id message.
                        if (e.ConnectState == ClientConnectStates.Connect) { }
                        else if (e.ConnectState == ClientConnectStates.Disconnect) {
                            // Only the first row with this client ID is removed. clientCnt is
                            // decremented even when no row is found.
                            ListViewItem disconnectedItem = null;
                            foreach (ListViewItem lv in listViewClient.Items) {
                                if (lv.SubItems[0].Text == e.ClientID.ToString()) {
                                    disconnectedItem = lv;
                                    break;
                                }
                            }

                            if (disconnectedItem != null) {
                                listViewClient.Items.Remove(disconnectedItem);
                            }
                            this.clientCnt--;
                        }
                    }

                } catch (Exception ex) {
                    this.PrintError(ex.StackTrace);
                    buttonCapture.Enabled = true;
                    captureCnt = 0;
                    trackBarCapture.Enabled = true;
                    comboBoxCaptureHeader.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Applies the same reset as a completed capture but saves nothing and sets the track bar
        /// straight to 0.
        /// </summary>
        private void ChangeCaptureEnabled(object sender, EventArgs e) {
            buttonCapture.Enabled = true;
            captureCnt = 0;
            trackBarCapture.Enabled = true;
            comboBoxCaptureHeader.Enabled = true;

            trackBarCapture.Value = 0; // 0の値でないとイベント発生しない
        }

        /*
         * 現在撮影している画像をすべてファイルに保存して，
         * コンボボックスに押し込む
         */ 
        private void SaveCurrentImages() {
            // Each listed camera's image is looked up by key. Parsing a camera ID can fail, and so
            // can saving a file; each failure is logged and the loop moves on.
            foreach (ListViewItem item in listViewClient.Items) {
                try {
                    int cameraID = int.Parse(item.SubItems[1].Text);
                    string imgName = string.Format("{0}_{1}", currentCaptureHeader, cameraID);
                    if (captureImageHolder.Contains(imgName)) {
                        Bitmap bmp = (Bitmap)captureImageHolder[imgName];

                        try {
                            // The header came from DateTime.ToString, so this parse reads it back
                            // as a DateTime.
                            DateTime dt = DateTime.Parse(currentCaptureHeader);
                            // Fields are zero-padded into a 14-digit string, so an hour of 9
                            // becomes "09".
                            string imgNameDate = string.Format("{0:0000}{1:00}{2:00}{3:00}{4:00}{5:00}", dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second);

                            // Produces StartupPath\capture\<14 digits>_<cameraID>.jpg.
                            string file = string.Format("{0}\\{1}\\{2}_{3}.jpg",
                                                        Application.StartupPath,
                                                        CAPTURE_DIRECTORY,
                                                        imgNameDate,
                                                        cameraID);
                            bmp.Save(file, System.Drawing.Imaging.ImageFormat.Jpeg);
                        } catch (Exception e) {
                            this.PrintError(e.ToString()); // ファイルに保存できなかった
                        }
                    }
                } catch (Exception e) {
                    this.PrintError(e.ToString());
                }
            }
        }

        /// <summary>
        /// Each Print method formats its text with the arguments and raises messageHandler under
        /// the lock. The severity is ERROR, the default, or DEBUG.
        /// </summary>
        public void PrintError(string m, params object[] args) {
            lock (this) {
                MessageEventArgs e = new MessageEventArgs(string.Format(m, args), States.ERROR);
                if (messageHandler != null) messageHandler(this, e);
            }
        }
        public void PrintMessage(string m, params object[] args) {
            lock (this) {
                MessageEventArgs e = new MessageEventArgs(string.Format(m, args));
                if (messageHandler != null) messageHandler(this, e);
            }
        }
        public void PrintDebug(string m, params object[] args) {
            lock (this) {
                MessageEventArgs e = new MessageEventArgs(string.Format(m, args), States.DEBUG);
                if (messageHandler != null) messageHandler(this, e);
            }
        }

        /*
         * 全コントロール設定ファイルに保存する
         */ 
        private void SaveSettingAll() {
            // Delegates to each control's own SaveSetting.
            this.messageControl.SaveSetting();
            this.serverControl.SaveSetting();
        }

        private void buttonCapture_Click(object sender, EventArgs e) {
            // The delay control allows 1 to 600 seconds, so the cast to int is exact.
            StartCapture((int)this.numericUpDownCaptureDelay.Value);
        }
        private void StartCapture(int delay) {
            if (listViewClient.Items.Count == 0) { // カメラが無いと進捗の最大値が-1になる
                this.PrintError("カメラが接続されていません．");
                return;
            }
            this.buttonCapture.Enabled = false;

            // Clients receive this target time as text, and the same text becomes the key prefix
            // for their images.
            DateTime dt = DateTime.Now.AddSeconds(delay);
            string dtString = dt.ToString();

            currentCaptureHeader = dtString;
            comboBoxCaptureHeader.Items.Add(currentCaptureHeader);
            // Selecting the new header raises SelectedIndexChanged. No images are stored under it
            // yet, so the picture does not change.
            comboBoxCaptureHeader.SelectedItem = currentCaptureHeader;
                        
            trackBarCapture.Enabled = false;
            // The track bar value is used directly as the camera ID in the key. With 3 rows it
            // selects IDs 0, 1 and 2.
            trackBarCapture.Maximum = listViewClient.Items.Count - 1;
            comboBoxCaptureHeader.Enabled = false;

            // With 3 cameras the maximum is 2 but three steps arrive; PerformStep stops at the
            // maximum.
            toolStripProgressBar1.Maximum = trackBarCapture.Maximum;
            toolStripProgressBar1.Value = 0;
            toolStripProgressBar1.Step = 1;



            // The counter is cleared before the broadcast so no reply from this capture is missed.
            captureCnt = 0;
            serverControl.WriteAllSockets(new string[] { "capture", dtString }
            );

        }


        /*
         * Byte配列をイメージに変換する
         */ 
        public Image ByteArrayToImage(byte[] b) {
            // ImageConverter decodes the encoded image bytes; OnServerReadEvent casts the result
            // to Bitmap.
            ImageConverter imgconv = new ImageConverter();
            Image img = (Image)imgconv.ConvertFrom(b);
            return img;
        }

        /*
         * イメージをByte配列に変換する
         */ 
        public byte[] ImageToByteArray(System.Drawing.Image img){
           // Encodes the image back to bytes through the same converter.
           ImageConverter imgconv = new ImageConverter();
           byte[] byteArray = (byte[])imgconv.ConvertTo(img, typeof(byte[]));
           return byteArray;
        }

        /// <summary>
        /// Sets each pixel's alpha byte from alphaBytes, which is indexed as [x, y].
        /// </summary>
        private void AddAlphaBytes(ref Bitmap bitmap, byte[,] alphaBytes) {
            BitmapData data = bitmap.LockBits(
                new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                ImageLockMode.WriteOnly,
                PixelFormat.Format32bppArgb);
            // For 32bpp data, a stride of 400 and a width of 100 give 4.
            int bytesPerPixel = data.Stride / data.Width;

            System.IntPtr ptr = data.Scan0;

            for (int y = 0; y < data.Height; ++y) {
                for (int x = 0; x < data.Width; ++x) {
                    // With a stride of 400, the pixel at x=2, y=1 starts at byte 408, and its
                    // alpha byte is 411.
                    int pos = data.Stride * y + x * bytesPerPixel;
                    byte val = alphaBytes[x, y];
                    // In 32bpp ARGB memory the byte order is B, G, R, A, so offset 3 is alpha.
                    Marshal.WriteByte(ptr, pos + 3, val); // add the alpha byte
                }
            }

            bitmap.UnlockBits(data);
        }

        /// <summary>
        /// Both handlers below route to the scroll handler, so any change of header or camera
        /// redraws the picture.
        /// </summary>
        private void trackBarCapture_ValueChanged(object sender, EventArgs e) {
            trackBarCapture_Scroll(sender, e);
        }

        private void comboBoxCaptureHeader_SelectedIndexChanged(object sender, EventArgs e) {
            trackBarCapture_Scroll(sender, e);
        }

        private void trackBarCapture_Scroll(object sender, EventArgs e) {
            string key = comboBoxCaptureHeader.SelectedItem.ToString() + "_" + trackBarCapture.Value.ToString();
            // If the key is missing, the previous image stays on screen.
            if (captureImageHolder.Contains(key)) {
                pictureBoxCapture.Image = (Image)captureImageHolder[key];
                pictureBoxCapture.Update();
            }
        }

        private void numericUpDownCaptureDelay_ValueChanged(object sender, EventArgs e) {
            // The button is enabled whenever the delay changes, even while a capture is still
            // waiting for images.
            this.buttonCapture.Enabled = true;
        }


    }
}
