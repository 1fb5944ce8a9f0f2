/*
 * Base for every test class: the constructor deletes the settings files and opens a fresh
 * MainForm, and Dispose closes it and deletes the files again, so no test sees another's settings.
 * xUnit builds a new instance per test, so each test gets its own form and server control. Helpers
 * reach private controls by reflection, start the server on a free loopback port, pump UI messages
 * while polling a condition, and write raw bytes to sockets. The assembly attribute runs the tests
 * one at a time because they share the settings files.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using MobiServer;
using Message = MobiServer.Message;
using Xunit;

// テストは同じ設定ファイルを使うので順に走らせる
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MultiCamServer.Tests {
    // MainForm を開いて閉じ，設定ファイルを残さないテストの土台
    public abstract class FormTest : IDisposable {
        protected MainForm form;
        protected TCPServer server;

        protected FormTest() {
            DeleteSettings();
            Open();
        }

        protected void Open() {
            form = new MainForm();
            Control.CheckForIllegalCrossThreadCalls = true; // UIスレッド外からの操作は例外にする
            form.Show();
            // Fetched again on each Open, since a new form brings a new server control.
            server = Field<TCPServer>(form, "serverControl");
        }

        public void Dispose() {
            // Closing the form saves settings, so they are deleted after it.
            form.Dispose();
            DeleteSettings();
        }

        protected static string StartupFile(string name) {
            return Application.StartupPath + @"\" + name;
        }

        static void DeleteSettings() {
            // File.Delete raises no error when the file is missing.
            File.Delete(StartupFile(@"setting\setting_server.txt"));
            File.Delete(StartupFile(@"setting\setting_message.txt"));
        }

        public static T Field<T>(object o, string name) {
            // Reads instance fields, public or not; a wrong name makes GetField return null and
            // GetValue then throws, failing the test.
            return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
        }

        protected string MessageText {
            get { return Field<RichTextBox>(Field<Message>(form, "messageControl"), "richTextBoxMessage").Text; }
        }

        // localhost のポート（既定は空きポート）で開始ボタンを押す
        protected int StartServer(bool binary = false, int port = 0) {
            // Port 0 means pick a free one.
            if (port == 0) port = FreePort();
            Field<NumericUpDown>(server, "numericUpDownPort").Value = port;
            Field<CheckBox>(server, "checkBoxLocalHost").Checked = true;
            Field<CheckBox>(server, "checkBoxBinary").Checked = binary;
            Field<Button>(server, "buttonServerStart").PerformClick();
            return port;
        }

        protected static int FreePort() {
            // Binding port 0 lets the OS choose a free port, which is read and released for the
            // server to use.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // GUIを回しながら条件を待つ
        protected static void Until(Func<bool> condition) {
            // Ten seconds, then the assertion fails with "timed out".
            DateTime limit = DateTime.Now.AddSeconds(10);
            while (!condition()) {
                Assert.True(DateTime.Now < limit, "timed out");
                // The form lives on the test thread, so work posted to it, such as new list rows,
                // only runs while this loop pumps messages.
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        protected static void Send(TcpClient client, string text) {
            Send(client, Encoding.UTF8.GetBytes(text));
        }

        protected static void Send(TcpClient client, byte[] bytes) {
            client.GetStream().Write(bytes, 0, bytes.Length);
        }
    }
}
