// Stand-in for the Ixvera IPC runtime (Ixvera.Proglibs.Ipc2): only the members this interface calls.
namespace Ixvera.Proglibs.Ipc2
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;

    /// <summary>
    /// Base of a service's connector: listens for clients on TCP, or connects to a server. The port
    /// is read from the environment variable named after the service with "_PORT" appended
    /// (TELEMETRYALERTERI_PORT), else DEFAULT_PORT.
    /// </summary>
    public class Connector
    {
        public const int DEFAULT_PORT = 47300;

        private TcpListener mListener;
        private readonly List<ConnectionHandler> mServerConnections = new List<ConnectionHandler>();

        /// <summary>
        /// The checksum of the protocol the registered server speaks.
        /// </summary>
        protected string ProtocolChksum { get; private set; }

        protected void SetProtocolChksum(string chksum)
        {
            ProtocolChksum = chksum;
        }

        /// <summary>
        /// Listens on loopback, or on every address if allowRemote. Each client's connection gets
        /// the stub with id 0, made by stubFactory for instance.
        /// </summary>
        protected void RegisterServerImpl(string name, bool allowRemote, Type type, object instance,
            Func<object, int, ConnectionHandler, IStub> stubFactory, List<string> dependencies)
        {
            TcpListener listener = new TcpListener(allowRemote ? IPAddress.Any : IPAddress.Loopback, GetPort(name));
            listener.Start();
            mListener = listener;
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        ConnectionHandler ch = new ConnectionHandler(listener.AcceptTcpClient(), true, dependencies);
                        ch.GetOrCreateStub(instance, type, stubFactory);
                        lock (mServerConnections)
                        {
                            mServerConnections.RemoveAll(c => !c.IsConnected);
                            mServerConnections.Add(ch);
                        }
                        new Thread(ch.Serve) { IsBackground = true }.Start();
                    }
                }
                catch (Exception e) when (e is SocketException || e is InvalidOperationException)
                {
                    // The listener was stopped.
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Stops listening and closes the clients' connections.
        /// </summary>
        protected void UnregisterServerImpl()
        {
            mListener?.Stop();
            lock (mServerConnections)
            {
                mServerConnections.ForEach(c => c.Close());
                mServerConnections.Clear();
            }
        }

        /// <summary>
        /// Connects to the server on host, or on this machine if host is null.
        /// </summary>
        protected ConnectionHandler ConnectImpl(string name, string host, List<string> dependencies)
        {
            return new ConnectionHandler(new TcpClient(host ?? "localhost", GetPort(name)), false, dependencies);
        }

        protected void DisconnectImpl(ConnectionHandler ch)
        {
            ch.Close();
        }

        private static int GetPort(string name)
        {
            string setting = Environment.GetEnvironmentVariable(name + "_PORT");
            return string.IsNullOrEmpty(setting) ? DEFAULT_PORT : int.Parse(setting);
        }
    }
}
