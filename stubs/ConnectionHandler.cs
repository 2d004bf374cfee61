// Stand-in for the Ixvera IPC runtime (Ixvera.Proglibs.Ipc2): only the members this interface calls.
namespace Ixvera.Proglibs.Ipc2
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net.Sockets;

    /// <summary>
    /// One TCP connection between a client and a server. Each message goes as its 4-byte length
    /// followed by its bytes; a request starts with the id of the stub it is for.
    /// </summary>
    public class ConnectionHandler
    {
        private readonly TcpClient mClient;
        private readonly BinaryReader mReader;
        private readonly BinaryWriter mWriter;
        private readonly List<string> mDependencies;
        private readonly object mSendLock = new object();
        private volatile bool mConnected = true;

        /// <summary>
        /// Client side: the proxies by stub id, held weakly so that their finalizers can run.
        /// </summary>
        private readonly Dictionary<int, WeakReference<IProxy>> mProxies = new Dictionary<int, WeakReference<IProxy>>();

        /// <summary>
        /// Server side: the stubs by id, and by type and object.
        /// </summary>
        private readonly Dictionary<int, IStub> mStubs = new Dictionary<int, IStub>();
        private readonly Dictionary<Type, Dictionary<object, IStub>> mStubsByKey = new Dictionary<Type, Dictionary<object, IStub>>();
        private int mNextStubId = 0;

        internal ConnectionHandler(TcpClient client, bool isServer, List<string> dependencies)
        {
            mClient = client;
            mClient.NoDelay = true;
            mReader = new BinaryReader(client.GetStream());
            mWriter = new BinaryWriter(client.GetStream());
            mDependencies = dependencies;
            IsServer = isServer;
        }

        public bool IsServer { get; }

        public bool IsConnected
        {
            get { return mConnected; }
        }

        public byte GetModuleId(string name)
        {
            return (byte)mDependencies.IndexOf(name);
        }

        public ByteStream Allocate(int size)
        {
            return new ByteStream(new MemoryStream(size));
        }

        public void Free(ByteStream stream)
        {
            if (stream != null)
            {
                stream.Buffer.Dispose();
            }
        }

        public ByteStream Send(ByteStream request)
        {
            return Send(request, false);
        }

        /// <summary>
        /// Sends a request and returns the reply, or null once the connection is lost.
        /// </summary>
        /// <param name="isConnect">The request is the connect call, whose caller needs the reply:
        /// a lost connection throws instead.</param>
        public ByteStream Send(ByteStream request, bool isConnect)
        {
            lock (mSendLock)
            {
                try
                {
                    WriteMessage(request);
                    return ReadMessage();
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                {
                    Close();
                    if (isConnect)
                    {
                        throw new IOException("The server closed the connection during connect", e);
                    }
                    return null;
                }
            }
        }

        public IProxy GetOrCreateProxy(int stubId, Func<int, ConnectionHandler, IProxy> factory)
        {
            lock (mProxies)
            {
                if (mProxies.TryGetValue(stubId, out WeakReference<IProxy> reference) && reference.TryGetTarget(out IProxy proxy))
                {
                    proxy.IncreaseReferenceCount();
                    return proxy;
                }
                proxy = factory(stubId, this);
                mProxies[stubId] = new WeakReference<IProxy>(proxy);
                return proxy;
            }
        }

        public void RemoveProxy(int stubId)
        {
            lock (mProxies)
            {
                mProxies.Remove(stubId);
            }
        }

        /// <summary>
        /// Returns the stub for this object and type, made by the factory with the next id the
        /// first time, and counted once more each time after.
        /// </summary>
        public IStub GetOrCreateStub(object key, Type type, Func<object, int, ConnectionHandler, IStub> factory)
        {
            lock (mStubs)
            {
                if (!mStubsByKey.TryGetValue(type, out Dictionary<object, IStub> stubs))
                {
                    stubs = new Dictionary<object, IStub>(ReferenceEqualityComparer.Instance);
                    mStubsByKey[type] = stubs;
                }
                if (stubs.TryGetValue(key, out IStub stub))
                {
                    stub.IncreaseReferenceCount();
                    return stub;
                }
                stub = factory(key, mNextStubId++, this);
                stubs[key] = stub;
                mStubs[stub.Id] = stub;
                return stub;
            }
        }

        /// <summary>
        /// Returns the stub with this id, or null.
        /// </summary>
        public IStub GetStub(int id)
        {
            lock (mStubs)
            {
                mStubs.TryGetValue(id, out IStub stub);
                return stub;
            }
        }

        public void DecreaseStubReferenceCount(IStub stub, int amount, Type type)
        {
            lock (mStubs)
            {
                if (stub.DecreaseReferenceCount(amount) <= 0)
                {
                    mStubs.Remove(stub.Id);
                    mStubsByKey[type].Remove(stub.Key);
                }
            }
        }

        /// <summary>
        /// Server side: answers each request in turn until the connection ends or a request fails.
        /// </summary>
        internal void Serve()
        {
            try
            {
                while (true)
                {
                    ByteStream request = ReadMessage();
                    IStub stub = GetStub(IntMarshaller.Decode(request.Reader, this));
                    WriteMessage(stub.Receive(request, this));
                }
            }
            catch (Exception e) when (!(e is IOException || e is ObjectDisposedException))
            {
                Console.Error.WriteLine("Request failed, closing the connection: " + e.Message);
            }
            catch (Exception)
            {
                // The connection ended.
            }
            finally
            {
                Close();
            }
        }

        /// <summary>
        /// Ends the connection; a server's stubs go with it.
        /// </summary>
        internal void Close()
        {
            mConnected = false;
            mClient.Close();
            lock (mStubs)
            {
                mStubs.Clear();
                mStubsByKey.Clear();
            }
        }

        private void WriteMessage(ByteStream message)
        {
            byte[] bytes = message.Buffer.ToArray();
            mWriter.Write(bytes.Length);
            mWriter.Write(bytes);
            mWriter.Flush();
        }

        private ByteStream ReadMessage()
        {
            int length = mReader.ReadInt32();
            byte[] bytes = mReader.ReadBytes(length);
            if (bytes.Length < length)
            {
                throw new EndOfStreamException();
            }
            return new ByteStream(new MemoryStream(bytes));
        }
    }
}
