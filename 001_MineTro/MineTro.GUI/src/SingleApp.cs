using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace MineTro.GUI
{
    /// <summary>
    /// Keeps one instance of the application: the first one listens on a loopback port of this
    /// machine; a later one sends its command-line arguments there (SendArgs) and ends. The first
    /// instance hands them to ArgsSend.
    /// </summary>
    public static class SingleApp
    {
        /// <summary>The loopback port the first instance listens on.</summary>
        public const int Port = 48231;

        static SingleAppChannel _channel;
        static bool? _isServer;

        /// <summary>Receives the arguments another instance sent, on a worker thread.</summary>
        public static Action<string[]> ArgsSend { get; set; }

        /// <summary>
        /// True in the first instance: the first call starts listening; false when another
        /// instance already listens.
        /// </summary>
        public static bool IsServer
        {
            get
            {
                if (_isServer == null)
                {
                    _channel = SingleAppChannel.TryListen(Port, delegate(string[] args)
                    {
                        Action<string[]> handler = ArgsSend;
                        if (handler != null) handler(args);
                    });
                    _isServer = _channel != null;
                }
                return _isServer.Value;
            }
        }

        /// <summary>Hands the arguments to the first instance.</summary>
        public static void SendArgs(string[] args)
        {
            SingleAppChannel.Send(Port, args);
        }
    }

    /// <summary>
    /// The loopback channel: a message is the argument count followed by the arguments, written
    /// with a BinaryWriter.
    /// </summary>
    public class SingleAppChannel : IDisposable
    {
        readonly TcpListener _listener;
        readonly Action<string[]> _received;

        SingleAppChannel(TcpListener listener, Action<string[]> received)
        {
            _listener = listener;
            _received = received;
            Thread thread = new Thread(Listen);
            thread.IsBackground = true;
            thread.Name = "SingleApp listener";
            thread.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)_listener.LocalEndpoint).Port; }
        }

        /// <summary>
        /// Listens on the loopback port (0: any free one); null when the port is taken.
        /// </summary>
        public static SingleAppChannel TryListen(int port, Action<string[]> received)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.ExclusiveAddressUse = true;
            try
            {
                listener.Start();
            }
            catch (SocketException)
            {
                return null;
            }
            return new SingleAppChannel(listener, received);
        }

        public static void Send(int port, string[] args)
        {
            if (args == null) args = new string[0];
            using (TcpClient client = new TcpClient())
            {
                client.Connect(IPAddress.Loopback, port);
                using (BinaryWriter writer = new BinaryWriter(client.GetStream()))
                {
                    writer.Write(args.Length);
                    // The first instance has a current folder of its own, so a file goes by its
                    // full path.
                    foreach (string arg in args)
                        writer.Write(File.Exists(arg) ? Path.GetFullPath(arg) : arg ?? "");
                    writer.Flush();
                }
            }
        }

        void Listen()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (SocketException) { return; }
                catch (ObjectDisposedException) { return; }
                catch (InvalidOperationException) { return; }

                string[] args;
                try
                {
                    using (client)
                    using (BinaryReader reader = new BinaryReader(client.GetStream()))
                    {
                        args = new string[reader.ReadInt32()];
                        for (int i = 0; i < args.Length; i++)
                            args[i] = reader.ReadString();
                    }
                }
                catch (IOException) { continue; }
                _received(args);
            }
        }

        public void Dispose()
        {
            _listener.Stop();
        }
    }
}
