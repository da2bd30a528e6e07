// Stand-in for libnca's ChunkedHttpReaderImpl: a small HTTP/1.1 client that sends one request and reports the
// response status, then each chunk of a chunked response body as it arrives, until the stream ends or is stopped.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace libnca
{
    public delegate void ChunkedHttpReaderActionHandler(string content);

    public delegate void ChunkedHttpReaderStateChangedHandler(bool connected);

    public delegate void ChunkedHttpReaderCanceledHandler();

    public sealed class ChunkedHttpReaderImpl
    {
        private readonly string method;
        private readonly string host;
        private readonly int port;
        private readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        private string url;
        private string content;
        private TcpClient client;
        private volatile bool running;

        public ChunkedHttpReaderImpl(string name, string method, string host, int port)
        {
            this.method = method;
            this.host = host;
            this.port = port;
        }

        /// <summary>Raised with each chunk of the response body.</summary>
        public event ChunkedHttpReaderActionHandler ActionEvent;

        /// <summary>Raised with whether the server answered 200 OK.</summary>
        public event ChunkedHttpReaderStateChangedHandler StateChangedEvent;

        /// <summary>Raised when the response has ended or the reader was stopped; start() may be called again then.</summary>
        public event ChunkedHttpReaderCanceledHandler CanceledEvent;

        public void setHeader(string name, string value)
        {
            headers[name] = value;
        }

        public void setUrl(string url)
        {
            this.url = url;
        }

        public void setContent(string content)
        {
            this.content = content;
        }

        public bool isRunning()
        {
            return running;
        }

        public void start()
        {
            if (running)
            {
                return;
            }
            running = true;
            client = new TcpClient();
            Task.Run(() => Read(client));
        }

        public void stop()
        {
            client?.Dispose();
        }

        private async Task Read(TcpClient connection)
        {
            try
            {
                await connection.ConnectAsync(host, port);
                Stream stream = new BufferedStream(connection.GetStream());
                byte[] body = Encoding.UTF8.GetBytes(content ?? string.Empty);
                var request = new StringBuilder();
                request.Append(method).Append(' ').Append(url).Append(" HTTP/1.1\r\n");
                request.Append("Host: ").Append(host).Append(':').Append(port).Append("\r\n");
                foreach (var header in headers)
                {
                    request.Append(header.Key).Append(": ").Append(header.Value).Append("\r\n");
                }
                request.Append("Content-Length: ").Append(body.Length).Append("\r\nConnection: close\r\n\r\n");
                byte[] head = Encoding.ASCII.GetBytes(request.ToString());
                await stream.WriteAsync(head, 0, head.Length);
                await stream.WriteAsync(body, 0, body.Length);
                await stream.FlushAsync();

                string[] status = ReadLine(stream).Split(' ');
                bool chunked = false;
                string line;
                while ((line = ReadLine(stream)).Length > 0)
                {
                    chunked |= line.StartsWith("Transfer-Encoding:", StringComparison.OrdinalIgnoreCase) && line.EndsWith("chunked", StringComparison.OrdinalIgnoreCase);
                }
                StateChangedEvent?.Invoke(status.Length > 1 && status[1] == "200");

                if (chunked)
                {
                    int size;
                    while ((size = Convert.ToInt32(ReadLine(stream).Split(';')[0].Trim(), 16)) > 0)
                    {
                        byte[] chunk = new byte[size];
                        stream.ReadExactly(chunk, 0, size);
                        ReadLine(stream);
                        ActionEvent?.Invoke(Encoding.UTF8.GetString(chunk));
                    }
                }
                else
                {
                    string rest = new StreamReader(stream, Encoding.UTF8).ReadToEnd();
                    if (rest.Length > 0)
                    {
                        ActionEvent?.Invoke(rest);
                    }
                }
            }
            catch (Exception)
            {
                // the connection failed, broke or was stopped
            }
            finally
            {
                connection.Dispose();
                running = false;
                CanceledEvent?.Invoke();
            }
        }

        private static string ReadLine(Stream stream)
        {
            var line = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) != '\n')
            {
                if (b < 0)
                {
                    throw new EndOfStreamException();
                }
                if (b != '\r')
                {
                    line.Append((char)b);
                }
            }
            return line.ToString();
        }
    }
}
