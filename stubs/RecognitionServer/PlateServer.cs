// Stand-in for the licence-plate recognition server that the Intellect driver (004) connects to: a
// TCP listener on 127.0.0.1 at the port of the recognition server in the host's device tree. It keeps
// every connection, sends each connected client the plates its host tells it to send, each as one
// line of XML (a CAR_PLATE element after the XML declaration, the JPEG as base64 text), and records
// what the clients send (the driver's "ping").
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace RecognitionServer
{
    public class PlateServer
    {
        private readonly List<TcpClient> _clients = new List<TcpClient>();
        private TcpListener _listener;

        public PlateServer(int port)
        {
            Port = port;
        }

        public int Port { get; }

        /// <summary>What each client sent, as "client text".</summary>
        public ConcurrentQueue<string> Received { get; } = new ConcurrentQueue<string>();
        public event Action<string> OnReceived;

        public int Clients
        {
            get { lock (_clients) return _clients.Count; }
        }

        public void Start()
        {
            var listener = new TcpListener(IPAddress.Loopback, Port);
            listener.Start();
            _listener = listener;
            new Thread(() => Accept(listener)) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Closes the port and every connection.
        /// </summary>
        public void Stop()
        {
            _listener?.Stop();
            _listener = null;
            lock (_clients)
            {
                _clients.ForEach(x => x.Close());
                _clients.Clear();
            }
        }

        /// <summary>
        /// Sends a recognised plate to every client and gives how many got it. Direction is the
        /// vehicle's ("in", "out"), camera the camera's number on its video server. The element
        /// always has its end tag, which the client waits for, even with no image.
        /// </summary>
        public int SendPlate(int camera, string direction, string plate, DateTime time, byte[] jpeg = null)
        {
            var element = new XElement("CAR_PLATE",
                new XAttribute("direction", direction),
                new XAttribute("cam-id", camera),
                new XAttribute("time", XmlConvert.ToString(time, XmlDateTimeSerializationMode.Local)),
                new XAttribute("plate", plate),
                jpeg == null ? "" : Convert.ToBase64String(jpeg));
            return SendRaw("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + element.ToString(SaveOptions.DisableFormatting));
        }

        /// <summary>
        /// Sends a line as it stands to every client and gives how many got it.
        /// </summary>
        public int SendRaw(string line)
        {
            var data = Encoding.UTF8.GetBytes(line + "\r\n");
            var sent = 0;
            lock (_clients)
                foreach (var client in _clients.ToArray())
                    try
                    {
                        client.GetStream().Write(data, 0, data.Length);
                        sent++;
                    }
                    catch (Exception)
                    {
                        Drop(client);
                    }
            return sent;
        }

        private void Accept(TcpListener listener)
        {
            try
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    lock (_clients) _clients.Add(client);
                    new Thread(() => Read(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception) { }
        }

        private void Read(TcpClient client)
        {
            var name = client.Client.RemoteEndPoint.ToString();
            var buffer = new byte[1024];
            try
            {
                int read;
                while ((read = client.GetStream().Read(buffer, 0, buffer.Length)) > 0)
                {
                    var line = name + " " + Encoding.UTF8.GetString(buffer, 0, read);
                    Received.Enqueue(line);
                    OnReceived?.Invoke(line);
                }
            }
            catch (Exception) { }
            Drop(client);
        }

        private void Drop(TcpClient client)
        {
            lock (_clients) _clients.Remove(client);
            client.Close();
        }
    }
}
