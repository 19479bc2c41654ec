/*
 * Runs a small HTTP/1.1 server on the loopback interface for tests that need a real endpoint. A
 * background loop accepts one connection at a time and reads the request head byte by byte. It
 * answers a CONNECT by opening TLS on the same socket, then reads the body by Content-Length,
 * records head plus body and replies with the fixed JSON body. AsProxy routes WebRequest traffic
 * through it for the span of one action.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Xunit;

// The tests share WebRequest.DefaultWebProxy and the program's folder, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxteRix.Tests
{
    /// <summary>
    /// A plain HTTP server on 127.0.0.1 that answers every request with one body and keeps what
    /// each request sent (head and body). Reached directly, or as the proxy for any address; an
    /// https address comes as CONNECT and is answered inside TLS with the test certificate.
    /// </summary>
    internal sealed class LoopbackServer : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port; Url reads it back from LocalEndpoint after
        /// Start.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly string responseBody;
        /// <summary>
        /// The accept loop's thread fills this list and the test thread reads it, so both sides
        /// lock it.
        /// </summary>
        private readonly List<string> requests = new List<string>();

        public LoopbackServer(string responseBody)
        {
            this.responseBody = responseBody;
            listener.Start();
            Task.Run(Serve);
        }

        public string Url
        {
            get { return "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/"; }
        }

        public string[] Requests
        {
            get { lock (requests) { return requests.ToArray(); } }
        }

        /// <summary>
        /// Sends every WebRequest of the block through this server, then puts the proxy back.
        /// </summary>
        public void AsProxy(Action action)
        {
            IWebProxy old = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = new WebProxy(Url);
            // Every server certificate is accepted so the loopback TLS with localhost.pfx
            // completes; both globals are restored or cleared in finally, even when the action
            // throws.
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
            try
            {
                action();
            }
            finally
            {
                WebRequest.DefaultWebProxy = old;
                ServicePointManager.ServerCertificateValidationCallback = null;
            }
        }

        private async Task Serve()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    // Once Dispose stops the listener the accept fails, which ends the loop.
                    client = await listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                using (client)
                {
                    Stream stream = client.GetStream();
                    string head = ReadHead(stream);
                    // For an https address through a proxy the client first sends CONNECT; after
                    // the 200 reply the same socket carries TLS, and the real request head follows
                    // inside it.
                    if (head.StartsWith("CONNECT "))
                    {
                        byte[] established = Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n");
                        stream.Write(established, 0, established.Length);
                        SslStream ssl = new SslStream(stream);
                        ssl.AuthenticateAsServer(new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "localhost.pfx"), ""));
                        stream = ssl;
                        head = ReadHead(stream);
                    }
                    Answer(stream, head);
                }
            }
        }

        private void Answer(Stream stream, string head)
        {
            int length = 0;
            foreach (string line in head.Split(new[] { "\r\n" }, StringSplitOptions.None))
            {
                if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                {
                    // 15 is the length of "Content-Length:"; without that header the body is taken
                    // as empty.
                    length = int.Parse(line.Substring(15).Trim());
                }
            }
            byte[] body = new byte[length];
            // Read can return fewer bytes than asked for, so it loops until the whole body is in.
            for (int read = 0; read < length;)
            {
                read += stream.Read(body, read, length - read);
            }
            lock (requests)
            {
                requests.Add(head + Encoding.UTF8.GetString(body));
            }
            byte[] answer = Encoding.UTF8.GetBytes(responseBody);
            byte[] answerHead = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/json; charset=utf-8\r\nContent-Length: "
                + answer.Length + "\r\nConnection: close\r\n\r\n");
            stream.Write(answerHead, 0, answerHead.Length);
            stream.Write(answer, 0, answer.Length);
            stream.Flush();
        }

        private static string ReadHead(Stream stream)
        {
            StringBuilder head = new StringBuilder();
            // Reads one byte at a time so nothing past the blank line is consumed and the body is
            // left for Answer; each byte becomes one char, and end of stream ends the head early.
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                int b = stream.ReadByte();
                if (b < 0)
                {
                    break;
                }
                head.Append((char)b);
            }
            return head.ToString();
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }
}
