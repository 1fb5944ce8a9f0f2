/*
 * Checks the capture button with fake cameras on loopback. Each fake camera sends its id line,
 * then on a background thread waits for one line from the server and answers with a 32x24 JPEG
 * filled with its own colour, framed by the server's binary delimiter on both sides. The first
 * test clicks capture with three cameras connected, waits for the button to be enabled again, then
 * checks the picture on screen and each saved file, found by the time in the header combo box and
 * the camera id. The second test clicks with no server started.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace MultiCamServer.Tests {
    public class CaptureTests : FormTest {
        /// <summary>
        /// Indexed by camera id, so the fake cameras can only use ids 0 to 2.
        /// </summary>
        static readonly Color[] colors = { Color.Red, Color.Lime, Color.Blue };

        // カメラ: capture の行を受けたら自分の色の JPEG を送る
        void Camera(TcpClient client, int cameraID) {
            byte[] boundary = Encoding.UTF8.GetBytes(server.DELIMITER_BINARY);
            Send(client, "id," + cameraID + "\r\n");
            new Thread(() => {
                // Any line unblocks the camera; its text is not checked to be a capture command.
                new StreamReader(client.GetStream()).ReadLine();
                using (Bitmap bmp = new Bitmap(32, 24))
                using (MemoryStream jpeg = new MemoryStream()) {
                    using (Graphics g = Graphics.FromImage(bmp)) g.Clear(colors[cameraID]);
                    bmp.Save(jpeg, ImageFormat.Jpeg);
                    // Delimiter, picture and delimiter go out in one write.
                    Send(client, boundary.Concat(jpeg.ToArray()).Concat(boundary).ToArray());
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// JPEG is lossy, so channels are compared with a tolerance: the summed difference must
        /// stay under 60, e.g. red read back as (250,3,2) gives 5+3+2 = 10 and passes.
        /// </summary>
        static void AssertColor(Color want, Bitmap bmp) {
            // Centre pixel of the 32x24 image, away from JPEG edge artefacts.
            Color c = bmp.GetPixel(16, 12);
            Assert.True(Math.Abs(c.R - want.R) + Math.Abs(c.G - want.G) + Math.Abs(c.B - want.B) < 60, want + " != " + c);
        }

        [Fact]
        public void CaptureSavesEachCamerasPictureUnderItsOwnID() {
            int port = StartServer(true);
            ListView list = Field<ListView>(form, "listViewClient");
            TcpClient[] clients = Enumerable.Range(0, 3).Select(i => new TcpClient("127.0.0.1", port)).ToArray();
            // Connection order differs from camera id, so the saved files only match if the server
            // names them by camera id, not by socket order.
            int[] cameraIDs = { 2, 0, 1 };
            for (int i = 0; i < 3; i++) {
                Camera(clients[i], cameraIDs[i]);
                // Waits for each row before connecting the next camera.
                Until(() => list.Items.Count == i + 1);
            }

            Button button = Field<Button>(form, "buttonCapture");
            button.PerformClick();
            // The button must be disabled while the capture runs and enabled again when it ends.
            Assert.False(button.Enabled);
            Until(() => button.Enabled);

            AssertColor(colors[0], (Bitmap)Field<PictureBox>(form, "pictureBoxCapture").Image); // カメラ0を表示
            DateTime time = DateTime.Parse(Field<ComboBox>(form, "comboBoxCaptureHeader").SelectedItem.ToString());
            for (int id = 0; id < 3; id++) {
                // Files are named capture time as yyyyMMddHHmmss, underscore, camera id; each is
                // deleted after checking so later runs start without them.
                string file = StartupFile(string.Format(@"capture\{0:yyyyMMddHHmmss}_{1}.jpg", time, id));
                using (Bitmap saved = new Bitmap(file)) AssertColor(colors[id], saved);
                File.Delete(file);
            }
            foreach (TcpClient client in clients) client.Close();
        }

        [Fact]
        public void CaptureWithoutCamerasReportsErrorAndStaysEnabled() {
            Button button = Field<Button>(form, "buttonCapture");
            button.PerformClick();
            // With no server started there are no cameras, so the button must stay enabled and an
            // error must be shown.
            Assert.True(button.Enabled);
            Assert.Contains("カメラが接続されていません", MessageText);
        }
    }
}
