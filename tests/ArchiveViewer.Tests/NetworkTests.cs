/*
 * Tests the update check against a local fake HTTP server. Serve opens a loopback listener on a
 * free port and makes it the default WebRequest proxy, so any request the program sends arrives
 * there. A background thread answers one connection with the given JSON body. Each answer is
 * matched with the window or message the program then shows. The last check runs after the
 * listener is stopped but with the proxy still set, so the connection fails.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ArchiveViewer;
using Xunit;

namespace ArchiveViewer.Tests
{
    public class NetworkTests
    {
        /// <summary>
        /// Answers every request that reaches it, as the update server does, on 127.0.0.1 (the program's proxy setting points at it)
        /// </summary>
        private static TcpListener Serve(string answer)
        {
            // Port 0 lets the operating system pick a free port, which is read back from
            // LocalEndpoint.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port.ToString());
            Thread thread = new Thread(delegate ()
            {
                // Stopping the listener before any request makes AcceptTcpClient throw a
                // SocketException, which the thread swallows.
                try
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    using (NetworkStream stream = client.GetStream())
                    {
                        StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                        Assert.Contains("release.php?kod=72_prv", reader.ReadLine());
                        // Headers are read up to the blank line that ends them, so the answer goes
                        // out only after the whole request is read.
                        while (reader.ReadLine() != string.Empty)
                        {
                        }
                        byte[] body = Encoding.UTF8.GetBytes(answer);
                        // Content-Length and "Connection: close" tell the client exactly where the
                        // body ends.
                        byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/json\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                        stream.Write(head, 0, head.Length);
                        stream.Write(body, 0, body.Length);
                    }
                }
                catch (SocketException)
                {
                }
            });
            thread.IsBackground = true;
            thread.Start();
            return listener;
        }

        private static void CheckForUpdate()
        {
            AppHost.Run(delegate { Network.UpdateApplicationThread(); }, null, Network.updateApplicationThreadClose);
        }

        [Fact]
        public void NewerVersionIsOfferedAndOtherAnswersAreReported()
        {
            AppHost.Start();
            TcpListener listener = Serve("{\"v\": \"1.2.3\", \"path\": \"http://example.invalid/av.zip\"}");
            CheckForUpdate();
            AppHost.WaitFor(() => AppHost.OpenForm<Form12>() != null, "the new version window");
            string text = AppHost.OnUi(() => string.Join("\n", AppHost.OpenForm<Form12>().Controls.Cast<Control>().Select(c => c.Text)));
            Assert.Contains("Текущая версия: 01.00.0000", text);
            // The server's 1.2.3 is shown as 01.02.0003, in the same form as the current
            // 01.00.0000.
            Assert.Contains("Новая версия: 01.02.0003", text);
            Assert.Contains("http://example.invalid/av.zip", text);
            AppHost.OnUi(() => AppHost.OpenForm<Form12>().Close());
            listener.Stop();

            // 1.0.0 is not newer than the current version. The next answer fails to parse, and the
            // one after it lacks the "v" field.
            listener = Serve("{\"v\": \"1.0.0\", \"path\": \"http://example.invalid/av.zip\"}");
            CheckForUpdate();
            Assert.Equal(new[] { "Обновления отсутствуют" }, AppHost.WaitMessages());
            listener.Stop();

            listener = Serve("{\"v\": \"1.x.0\", \"path\": \"\"}");
            CheckForUpdate();
            Assert.Equal(new[] { "Приняты некорректные данные" }, AppHost.WaitMessages());
            listener.Stop();

            listener = Serve("{\"error\": \"unknown product code\"}");
            CheckForUpdate();
            Assert.Equal(new[] { "Данные не получены" }, AppHost.WaitMessages());
            listener.Stop();

            CheckForUpdate(); // no server
            Assert.Equal(new[] { "Данные не получены" }, AppHost.WaitMessages());
            // Clearing the proxy keeps later requests from going to the stopped listener.
            WebRequest.DefaultWebProxy = null;
        }

        [Fact]
        public void VersionNeedsThreeNumbers()
        {
            uint[] version;
            // 0 means all three numbers parsed. A non-numeric part, two parts or four parts each
            // give 1.
            Assert.Equal(0, Network.GetVersionValue("12.0.345", out version));
            Assert.Equal(new uint[] { 12, 0, 345 }, version);
            Assert.Equal(1, Network.GetVersionValue("1.2a.3", out version));
            Assert.Equal(1, Network.GetVersionValue("1.2", out version));
            Assert.Equal(1, Network.GetVersionValue("1.2.3.4", out version));
        }
    }
}
