// CameraClient: カメラ（カメラクライアントを動かす携帯電話）の代わりのスタブ．
// 実機が無いので，撮影の代わりに指定したファイルを送る．
// 使い方: mono CameraClient.exe <host> <port> <cameraID> <file>
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace CameraClient {
    static class Program {
        // サーバーの既定のバイナリデリミタ
        const string BOUNDARY = "----qwertyqwertyqwerty------";

        static void Main(string[] args) {
            TcpClient client = new TcpClient(args[0], int.Parse(args[1]));
            NetworkStream stream = client.GetStream();
            byte[] id = Encoding.UTF8.GetBytes("id," + args[2] + "\r\n");
            stream.Write(id, 0, id.Length);
            Console.WriteLine("camera {0}: connected to {1}:{2}", args[2], args[0], args[1]);

            StreamReader reader = new StreamReader(stream, Encoding.UTF8);
            string line;
            while ((line = reader.ReadLine()) != null) {
                string[] items = line.Split(new char[] { ',' }, 2);
                if (items[0] != "capture") continue;
                // 指定の時刻まで待って撮影（ファイルを送る）
                TimeSpan wait = DateTime.Parse(items[1]) - DateTime.Now;
                if (wait > TimeSpan.Zero) Thread.Sleep(wait);
                byte[] boundary = Encoding.UTF8.GetBytes(BOUNDARY);
                byte[] picture = File.ReadAllBytes(args[3]);
                stream.Write(boundary, 0, boundary.Length);
                stream.Write(picture, 0, picture.Length);
                stream.Write(boundary, 0, boundary.Length);
                Console.WriteLine("camera {0}: capture at {1}, sent {2} ({3} bytes)", args[2], items[1], args[3], picture.Length);
            }
            Console.WriteLine("camera {0}: disconnected", args[2]);
        }
    }
}
