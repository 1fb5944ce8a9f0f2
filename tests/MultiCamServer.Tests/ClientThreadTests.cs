/*
 * Checks how TCPServer reads and writes client connections, seen through its read handler and the
 * client list view. The constructor registers a handler that records every event; Lines picks the
 * text-line events, which carry Args, and Count picks the bare connect and disconnect events,
 * which carry neither Args nor Bytes. Each test starts the server on loopback, drives it with raw
 * sockets and polls with Until until the recorded events and rows show the expected state.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using MobiServer;
using Xunit;

namespace MultiCamServer.Tests {
    public class ClientThreadTests : FormTest {
        readonly List<ServerEventArgs> events = new List<ServerEventArgs>();

        public ClientThreadTests() {
            // The handler and the readers below share the list under the same lock.
            server.AddReadHandler((sender, e) => { lock (events) events.Add(e); });
        }

        ServerEventArgs[] Lines() {
            lock (events) return events.Where(e => e.Args != null).ToArray();
        }

        int Count(ClientConnectStates state) {
            lock (events) return events.Count(e => e.Args == null && e.Bytes == null && e.ConnectState == state);
        }

        ListView.ListViewItemCollection Rows {
            get { return Field<ListView>(form, "listViewClient").Items; }
        }

        [Fact]
        public void LinesReachReadHandlerAsArgsAndListTheCamera() {
            int port = StartServer();
            using (TcpClient client = new TcpClient("127.0.0.1", port)) {
                // "msg,a" has no line end, so only the id line counts until "b,c\r\n" completes it
                // as "msg,ab,c".
                Send(client, "id,3\r\nmsg,a");
                Until(() => Lines().Length == 1);
                Send(client, "b,c\r\n");
                Until(() => Lines().Length == 2 && Rows.Count == 1); // 行はUIスレッドで加わる

                int cid = Lines()[0].ClientID;
                Assert.Equal(new[] { "id", "3" }, Lines()[0].Args);
                // The joined line splits on the comma into three items.
                Assert.Equal(new[] { "msg", "ab", "c" }, Lines()[1].Args);
                Assert.Equal(cid, Lines()[1].ClientID);
                Assert.Equal(1, Count(ClientConnectStates.Connect));
                IPEndPoint local = (IPEndPoint)client.Client.LocalEndPoint;
                // Row columns: client id, camera id from the id line, remote address and the
                // client's local port as the server sees it.
                Assert.Equal(new[] { cid.ToString(), "3", "127.0.0.1", local.Port.ToString() },
                             Rows[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
            }
        }

        [Fact]
        public void PictureBetweenDelimitersArrivesAsSameBytesThenLinesResume() {
            int port = StartServer(true);
            byte[] boundary = Encoding.UTF8.GetBytes(server.DELIMITER_BINARY);
            // The picture holds text that looks like a line plus 10000 bytes cycling 0 to 255;
            // none of it may come out as a line event.
            byte[] picture = Encoding.UTF8.GetBytes("not,a\r\nline").Concat(Enumerable.Range(0, 10000).Select(i => (byte)i)).ToArray();
            using (TcpClient client = new TcpClient("127.0.0.1", port)) {
                // 終わりの境界は二回に分かれて届く
                Send(client, boundary.Concat(picture).Concat(boundary.Take(5)).ToArray());
                // The pause makes the two halves of the closing delimiter likely to arrive in
                // separate reads.
                Thread.Sleep(200);
                Send(client, boundary.Skip(5).Concat(Encoding.UTF8.GetBytes("after,1\r\n")).ToArray());
                Until(() => Lines().Length == 1);

                // Exactly one byte event must exist and hold the picture without the delimiters.
                lock (events) Assert.Equal(picture, events.Single(e => e.Bytes != null).Bytes);
                // Only "after,1" is a line, so line parsing picks up right after the closing
                // delimiter.
                Assert.Equal(new[] { "after", "1" }, Lines()[0].Args);
            }
        }

        [Fact]
        public void WriteAllSocketsSendsOneLineWithChosenDelimitersToEveryClient() {
            // Index 1 is tab and index 2 is \n, per the comments here.
            Field<ComboBox>(server, "comboBoxDelimiterItem").SelectedIndex = 1; // \t
            Field<ComboBox>(server, "comboBoxDelimiterLine").SelectedIndex = 2; // \n
            int port = StartServer();
            using (TcpClient a = new TcpClient("127.0.0.1", port))
            using (TcpClient b = new TcpClient("127.0.0.1", port)) {
                Send(a, "id\t7\n");
                // Client b never sends anything but still counts as connected, so two Connect
                // events are awaited.
                Until(() => Lines().Length == 1 && Count(ClientConnectStates.Connect) == 2);
                Assert.Equal(new[] { "id", "7" }, Lines()[0].Args);

                server.WriteAllSockets(new[] { "capture", "x y" });
                foreach (TcpClient client in new[] { a, b }) {
                    // "capture\tx y\n" is 7+1+3+1 = 12 bytes; the space inside the second item is
                    // kept.
                    byte[] line = new byte[12];
                    client.ReceiveTimeout = 5000;
                    // A single Read may return fewer bytes than asked, so reading loops until all
                    // 12 arrived.
                    for (int n = 0; n < line.Length; ) n += client.GetStream().Read(line, n, line.Length - n);
                    Assert.Equal("capture\tx y\n", Encoding.UTF8.GetString(line));
                }
            }
        }

        [Fact]
        public void ClosedClientGivesDisconnectOnceAndLeavesTable() {
            int port = StartServer();
            TcpClient client = new TcpClient("127.0.0.1", port);
            Send(client, "id,4\r\n");
            Until(() => Rows.Count == 1);
            int cid = Lines()[0].ClientID;
            Assert.NotNull(server.GetClient(cid));

            client.Close();
            Until(() => Rows.Count == 0);
            Assert.Null(server.GetClient(cid));
            // Closing the client must give one Disconnect event, not one per reader or cleanup
            // step.
            Assert.Equal(1, Count(ClientConnectStates.Disconnect));
        }

        [Fact]
        public void ClientOverMaximumIsClosed() {
            int port = StartServer();
            // Eleven clients but only ten Connect events are awaited.
            TcpClient[] clients = Enumerable.Range(0, 11).Select(i => new TcpClient("127.0.0.1", port)).ToArray();
            Until(() => Count(ClientConnectStates.Connect) == 10);
            // With the timeout a hanging read throws and the test fails instead of blocking.
            clients[10].ReceiveTimeout = 5000;
            // A read returning 0 means the server closed the eleventh socket.
            Assert.Equal(0, clients[10].GetStream().Read(new byte[1], 0, 1)); // 11台目は切られる
            foreach (TcpClient client in clients) client.Close();
        }

        [Fact]
        public void StopClosesEveryClientAfterCameraRowReplaced() {
            int port = StartServer();
            Assert.Contains("Port:" + port, MessageText);
            TcpClient[] clients = Enumerable.Range(0, 3).Select(i => new TcpClient("127.0.0.1", port)).ToArray();
            for (int i = 0; i < 3; i++) {
                // Client 0 is camera 0; clients 1 and 2 both claim camera 1.
                Send(clients[i], "id," + (i == 0 ? 0 : 1) + "\r\n");
                Until(() => Lines().Length == i + 1);
            }
            // 同じカメラIDの行は置き換わる
            Until(() => Rows.Count == 2 && Rows[1].Text == Lines()[2].ClientID.ToString());

            Field<Button>(server, "buttonServerStop").PerformClick();
            // Stop must disconnect all three clients and clear the table.
            Until(() => Count(ClientConnectStates.Disconnect) == 3 && Rows.Count == 0);
            Assert.Contains("サーバーを停止しました", MessageText);
            foreach (TcpClient client in clients) {
                client.ReceiveTimeout = 5000;
                Assert.Equal(0, client.GetStream().Read(new byte[1], 0, 1));
                client.Close();
            }
        }
    }
}
