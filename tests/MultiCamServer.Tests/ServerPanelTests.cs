/*
 * Checks the message panel and the server settings panel: errors in red and debug lines shown only
 * while the debug box is checked, all settings surviving a close and reopen with auto start
 * listening, and a start on a port already in use reporting failure and leaving the start button
 * enabled.
 */
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using MobiServer;
using Message = MobiServer.Message;
using Xunit;

namespace MultiCamServer.Tests {
    public class ServerPanelTests : FormTest {
        [Fact]
        public void MessagePanelShowsErrorsInRedAndDebugOnlyWhileChecked() {
            Message message = Field<Message>(form, "messageControl");
            RichTextBox box = Field<RichTextBox>(message, "richTextBoxMessage");
            // The text is formatted with its arguments, giving "bad 1".
            form.PrintError("bad {0}", 1);
            // Debug text printed while the box is unchecked is dropped, not shown later.
            form.PrintDebug("hidden");
            Field<CheckBox>(message, "checkBoxDebug").Checked = true;
            form.PrintDebug("shown");
            form.PrintMessage("plain");

            // The trailing empty line shows each message ends with a line break.
            Assert.Equal(new[] { "bad 1", "shown", "plain", "" }, box.Lines);
            // Selecting a message's text exposes its colour through SelectionColor.
            box.Select(box.Text.IndexOf("bad 1"), 5);
            Assert.Equal(Color.Red.ToArgb(), box.SelectionColor.ToArgb());
            box.Select(box.Text.IndexOf("plain"), 5);
            Assert.NotEqual(Color.Red.ToArgb(), box.SelectionColor.ToArgb());
        }

        [Fact]
        public void SettingsComeBackAfterRestartAndAutoStartListens() {
            int port = FreePort();
            Field<NumericUpDown>(server, "numericUpDownPort").Value = port;
            Field<CheckBox>(server, "checkBoxLocalHost").Checked = true;
            Field<CheckBox>(server, "checkBoxAutoStart").Checked = true;
            Field<ComboBox>(server, "comboBoxDelimiterItem").SelectedIndex = 1;
            Field<ComboBox>(server, "comboBoxDelimiterLine").SelectedIndex = 2;
            Field<CheckBox>(server, "checkBoxBinary").Checked = true;
            Field<TextBox>(server, "textBoxBinary").Text = "--b--";
            Field<CheckBox>(Field<Message>(form, "messageControl"), "checkBoxDebug").Checked = true;
            // The constructor deleted settings only once, so the file saved here survives into the
            // new form built by Open.
            form.Dispose(); // ウィンドウを閉じると保存される
            Open();

            Assert.Equal(port, (int)Field<NumericUpDown>(server, "numericUpDownPort").Value);
            Assert.True(Field<CheckBox>(server, "checkBoxLocalHost").Checked);
            // Combo indexes 1 and 2 come back as tab and \n.
            Assert.Equal("\t", server.DELIMITER_ARGS);
            Assert.Equal("\n", server.DELIMITER_LINE);
            Assert.True(Field<CheckBox>(server, "checkBoxBinary").Checked);
            Assert.Equal("--b--", server.DELIMITER_BINARY);
            Assert.True(Field<CheckBox>(Field<Message>(form, "messageControl"), "checkBoxDebug").Checked);
            // The connect succeeding shows the reopened server listens without a click; using
            // closes the socket at once.
            using (TcpClient client = new TcpClient("127.0.0.1", port)) { } // 自動的に起動している
        }

        [Fact]
        public void StartOnHeldPortReportsFailure() {
            // Port 0 makes the OS pick a port, which the holder keeps busy so the server's start
            // fails.
            TcpListener holder = new TcpListener(IPAddress.Loopback, 0);
            holder.Start();
            try {
                StartServer(port: ((IPEndPoint)holder.LocalEndpoint).Port);

                Assert.Contains("サーバーの開始に失敗しました", MessageText);
                Assert.True(Field<Button>(server, "buttonServerStart").Enabled);
            } finally {
                // Releases the port even when an assertion fails.
                holder.Stop();
            }
        }
    }
}
