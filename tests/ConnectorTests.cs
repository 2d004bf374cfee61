/*
 * Tests the connector end to end through real calls. Each test registers a MemoryService as the
 * server, connects to it, and checks root and settings proxies, stub ids, reference release, and
 * connection shutdown. xUnit calls Dispose after every test, which unregisters the server so the
 * next test can listen again. CountingBroker wraps the default broker to count what it makes and
 * to keep the client's ConnectionHandler, which lets a test send hand-built bytes. The last two
 * tests check SettingItem's equality and text, and that each marshaller's SizeOf equals what its
 * Encode writes.
 */
namespace Ixvera.IFace.Telemetryalerteri.Tests
{
    using Ixvera.Proglibs.Ipc2;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net.Sockets;
    using System.Runtime.CompilerServices;
    using Xunit;

    /// <summary>
    /// The caller's implementation: one dictionary-backed settings object per name.
    /// </summary>
    internal class MemoryService : ITelemetryalerteri
    {
        /// <summary>
        /// Internal so the tests can read and change the server-side objects directly.
        /// </summary>
        internal readonly Dictionary<string, MemorySettings> mServers = new Dictionary<string, MemorySettings>();

        public ISettings GetSettingsServer(String name)
        {
            if (!mServers.ContainsKey(name))
            {
                mServers[name] = new MemorySettings();
            }
            // The same name returns the same object. Stubs are looked up by object reference, so
            // the same object keeps the same stub and proxy.
            return mServers[name];
        }
    }

    internal class MemorySettings : ISettings
    {
        internal readonly Dictionary<string, string> mValues = new Dictionary<string, string>();

        public List<SettingItem> GetSetting(List<String> keys)
        {
            return keys.Select(k => new SettingItem() { Key = k, Value = mValues.GetValueOrDefault(k) }).ToList();
        }

        public void SetSetting(List<SettingItem> items)
        {
            // A later item with the same key overwrites an earlier one.
            items.ForEach(item => mValues[item.Key] = item.Value);
        }

        public PossibleValues GetPossibleValues(String key)
        {
            // Returns the current values of every key, whatever key is asked for.
            return new PossibleValues() { Values = mValues.Values.ToList() };
        }
    }

    /// <summary>
    /// A broker that counts what it makes and keeps the client's connection.
    /// </summary>
    internal class CountingBroker : InterfaceBroker
    {
        /// <summary>
        /// Counts root proxies made on the client and settings stubs made on the server.
        /// </summary>
        internal int mMade;
        internal ConnectionHandler mClient;

        public override IProxy MakeTelemetryalerteriProxy(int id, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            mMade++;
            // Keeps the handler so that BadRequestsEndTheConnection can send raw requests on it.
            mClient = ch;
            return base.MakeTelemetryalerteriProxy(id, ch, brokers);
        }

        public override IStub MakeSettingsStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, ISettings instance)
        {
            mMade++;
            return base.MakeSettingsStub(key, id, ch, brokers, instance);
        }
    }

    internal class CountingBrokers : IInterfaceBrokers
    {
        public InterfaceBroker Telemetryalerteri { get; } = new CountingBroker();
    }

    public class ConnectorTests : IDisposable
    {
        private readonly MemoryService mService = new MemoryService();
        private static readonly List<String> sKeys = new List<String>() { "volume", "mode" };

        public void Dispose()
        {
            // Stops the listener and closes its connections, so the next test can bind the same
            // port.
            TelemetryalerteriConnector.UnregisterServer();
        }

        private ITelemetryalerteri Start()
        {
            TelemetryalerteriConnector.RegisterServer(mService);
            return TelemetryalerteriConnector.Connect();
        }

        private static int StubId(object proxy)
        {
            return ((IProxy)proxy).StubId;
        }

        [Fact]
        public void ConnectGivesTheRootProxy()
        {
            // The accept loop makes the root stub first on each connection, and ids start at 0.
            Assert.Equal(0, StubId(Start()));
        }

        [Fact]
        public void RemoteServerTakesAClientByHostName()
        {
            // With remote allowed the server listens on every address, so connecting by host name
            // works.
            TelemetryalerteriConnector.RegisterServer(mService, true);
            Assert.NotNull(TelemetryalerteriConnector.Connect("localhost").GetSettingsServer("a"));
        }

        [Fact]
        public void SameSettingsServerIsOneProxy()
        {
            ITelemetryalerteri root = Start();
            ISettings settings = root.GetSettingsServer("a");
            // Same object, same stub id, so GetOrCreateProxy returns the live proxy. Name "b" is a
            // new object and gets the next id.
            Assert.Same(settings, root.GetSettingsServer("a"));
            Assert.NotEqual(StubId(settings), StubId(root.GetSettingsServer("b")));
        }

        [Fact]
        public void SettingsRunOnTheServersObject()
        {
            ISettings settings = Start().GetSettingsServer("a");
            // "" goes on the wire as length 0, which is distinct from null sent as -1.
            settings.SetSetting(new List<SettingItem>() { new SettingItem() { Key = "volume", Value = "7" }, new SettingItem() { Key = "mode", Value = "" } });
            Assert.Equal("7", mService.mServers["a"].mValues["volume"]);
            // Changing the server's dictionary directly shows that GetSetting reads the server's
            // state: null prints as 'none' and "" prints as empty.
            mService.mServers["a"].mValues["volume"] = null;
            List<SettingItem> items = settings.GetSetting(sKeys);
            Assert.Equal(new[] { "SettingItem; key=volume; value='none'", "SettingItem; key=mode; value=" }, items.Select(i => i.ToString()));
            Assert.Equal(new[] { null, "" }, settings.GetPossibleValues("mode").Values);
        }

        [Fact]
        public void ReleaseDropsEveryReferenceOfTheProxy()
        {
            ITelemetryalerteri root = Start();
            ISettings settings = root.GetSettingsServer("a");
            // The second call counts the same stub and proxy up once more. ReleaseReferences drops
            // both counts, so the stub is removed and the next call makes a new one: root 0, "a"
            // 1, then 2.
            root.GetSettingsServer("a");
            ((IProxy)settings).ReleaseReferences();
            Assert.NotEqual(StubId(settings), StubId(root.GetSettingsServer("a")));
        }

        /// <summary>
        /// NoInlining keeps the proxy local to this frame, so the test method holds no reference to
        /// it when GC.Collect runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int DropSettingsProxy(ITelemetryalerteri root)
        {
            return StubId(root.GetSettingsServer("a"));
        }

        [Fact]
        public void FinalizerReleasesADroppedProxy()
        {
            ITelemetryalerteri root = Start();
            int first = DropSettingsProxy(root);
            // The handler holds proxies only weakly, so the dropped proxy can be collected and its
            // finalizer can release the stub before the next call.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Assert.NotEqual(first, StubId(root.GetSettingsServer("a")));
        }

        [Fact]
        public void DisconnectEndsTheConnection()
        {
            ITelemetryalerteri root = Start();
            ISettings settings = root.GetSettingsServer("a");
            TelemetryalerteriConnector.Disconnect(root);
            // The handler is closed, so any call through the settings proxy throws.
            Assert.ThrowsAny<Exception>(() => settings.GetSetting(sKeys));
            ((IProxy)settings).ReleaseReferences();
        }

        [Fact]
        public void UnregisterServerEndsListeningAndConnections()
        {
            ISettings settings = Start().GetSettingsServer("a");
            TelemetryalerteriConnector.UnregisterServer();
            // The listener has stopped, so the TcpClient constructor fails to connect.
            Assert.ThrowsAny<SocketException>(() => TelemetryalerteriConnector.Connect());
            // UnregisterServer also closed the server-side connection that the existing proxy
            // uses.
            Assert.ThrowsAny<Exception>(() => settings.GetSetting(sKeys));
        }

        [Fact]
        public void CustomBrokersMakeTheProxiesAndStubs()
        {
            CountingBrokers server = new CountingBrokers();
            CountingBrokers client = new CountingBrokers();
            TelemetryalerteriConnector.RegisterServerUsingBrokers(mService, server);
            TelemetryalerteriConnector.ConnectUsingBrokers(client).GetSettingsServer("a");
            // The server's broker made one settings stub and the client's broker made one root
            // proxy. Neither counts the other kind.
            Assert.Equal(1, ((CountingBroker)server.Telemetryalerteri).mMade);
            Assert.Equal(1, ((CountingBroker)client.Telemetryalerteri).mMade);
        }

        [Fact]
        public void BadRequestsEndTheConnection()
        {
            TelemetryalerteriConnector.RegisterServer(mService);
            CountingBrokers brokers = new CountingBrokers();
            TelemetryalerteriConnector.ConnectUsingBrokers(brokers);
            ConnectionHandler ch = ((CountingBroker)brokers.Telemetryalerteri).mClient;
            // 9 bytes: stub id 0 (4), module id (1), function id 99 (4). 99 is not a FunctionID,
            // so the server closes the connection without replying. Send then gets no reply,
            // returns null, and marks the handler closed.
            ByteStream request = ch.Allocate(9);
            IntMarshaller.Encode(request.Writer, 0, ch);
            ByteMarshaller.Encode(request.Writer, 0, ch);
            IntMarshaller.Encode(request.Writer, 99, ch);
            Assert.Null(ch.Send(request));
            Assert.False(ch.IsConnected);

            // A new connection has its own handler and stubs, so the failed one does not affect
            // it.
            ITelemetryalerteri root = TelemetryalerteriConnector.Connect();
            ISettings released = root.GetSettingsServer("a");
            ((IProxy)released).ReleaseReferences();
            // The released stub id is no longer in the server's table, so GetStub returns null and
            // the request fails inside Serve. Serve then closes the whole connection, which is why
            // the root call below also throws.
            Assert.ThrowsAny<Exception>(() => released.GetSetting(sKeys));
            Assert.ThrowsAny<Exception>(() => root.GetSettingsServer("a"));
        }

        [Fact]
        public void SettingItemRules()
        {
            SettingItem item = new SettingItem() { Key = "k", Value = "v" };
            SettingItem copy = new SettingItem(item);
            SettingItem swapped = new SettingItem() { Key = "v", Value = "k" };
            Assert.NotSame(item, copy);
            Assert.True(item == copy && item.Equals(copy) && item.GetHashCode() == copy.GetHashCode());
            // Swapping key and value gives an unequal item with the same hash.
            Assert.True(item != swapped && item.GetHashCode() == swapped.GetHashCode());
            // Comparing with null, on either side, or with another type gives false without
            // throwing.
            Assert.False(item == null || null == item || item.Equals("k"));
            Assert.Equal("SettingItem; key=k; value=v", item.ToString());
            // A null Key prints as 'none'. An unset Value prints as empty, unlike a null Value,
            // which prints 'none'.
            Assert.Equal("SettingItem; key='none'; value=", new SettingItem() { Key = null }.ToString());
        }

        [Fact]
        public void SizeOfIsWhatEncodeWrites()
        {
            // Covers a two-byte UTF-8 character, a null, and an empty string. Null and "" differ
            // on the wire (-1 versus 0) but each takes 4 bytes, so the keys total 18.
            List<String> keys = new List<String>() { "é", null, "" };
            List<SettingItem> items = new List<SettingItem>() { new SettingItem() { Key = "é", Value = null } };
            PossibleValues values = new PossibleValues() { Values = keys };
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            SettingKeysMarshaller.Encode(writer, keys, null, null);
            Assert.Equal(SettingKeysMarshaller.SizeOf(keys), stream.Length);
            SettingItemsMarshaller.Encode(writer, items, null, null);
            PossibleValuesMarshaller.Encode(writer, values, null, null);
            // The stream keeps growing across the three Encode calls, so its length is compared
            // with the sum of all three sizes.
            Assert.Equal(SettingKeysMarshaller.SizeOf(keys) + SettingItemsMarshaller.SizeOf(items) + PossibleValuesMarshaller.SizeOf(values), stream.Length);
        }
    }
}
