namespace Ixvera.IFace.Telemetryalerteri
{
    /// <summary>
    /// Factory for the proxies and stubs of this interface; every method is virtual so a subclass
    /// can substitute its own proxy or stub types while the marshallers keep calling through here.
    /// </summary>
    public class InterfaceBroker
    {
        /// <summary>
        /// Create a instance of a SettingsProxy object.
        /// May be overridden to return a custom version.
        /// </summary>
        /// <param name="id">The id of the object.</param>
        /// <param name="ch">The connection handler.</param>
        /// <param name="brokers">Broker instance.</param>
        public virtual Ixvera.Proglibs.Ipc2.IProxy MakeSettingsProxy(int id,
            Ixvera.Proglibs.Ipc2.ConnectionHandler ch,
            IInterfaceBrokers brokers)
        {
            // The proxy starts with a reference count of one, matching the single reference the
            // stub holds for it.
            return new SettingsProxy(id, ch, brokers);
        }

        /// <summary>
        /// Create an instance of a SettingsStub object.
        /// May be overridden to return a custom version.
        /// </summary>
        /// <param name="id">The id of the object.</param>
        /// <param name="instance">The implementing server object.</param>
        /// <param name="ch">The connection handler.</param>
        /// <param name="brokers">Broker instance.</param>
        public virtual Ixvera.Proglibs.Ipc2.IStub MakeSettingsStub(object key, int id,
            Ixvera.Proglibs.Ipc2.ConnectionHandler ch,
            IInterfaceBrokers brokers,
            ISettings instance)
        {
            // The key is passed through unchanged; the connection handler uses it to find an
            // existing stub for the same instance.
            return new SettingsStub(key, id, ch, brokers, instance);
        }

        /// <summary>
        /// Retrieve an interface for the implementing server object from a stub.
        /// </summary>
        /// <param name="stub">The stub for the object.</param>
        public virtual ISettings GetSettingsInstance(Ixvera.Proglibs.Ipc2.IStub stub)
        {
            // The "as" cast yields null for a stub of another type, so dereferencing it throws;
            // callers must pass a stub made by MakeSettingsStub.
            return (stub as SettingsStub).Instance;
        }

        /// <summary>
        /// Create a instance of a TelemetryalerteriProxy object.
        /// May be overridden to return a custom version.
        /// </summary>
        /// <param name="id">The id of the object.</param>
        /// <param name="ch">The connection handler.</param>
        /// <param name="brokers">Broker instance.</param>
        public virtual Ixvera.Proglibs.Ipc2.IProxy MakeTelemetryalerteriProxy(int id,
            Ixvera.Proglibs.Ipc2.ConnectionHandler ch,
            IInterfaceBrokers brokers)
        {
            // Used both for the connect reply and for any later decoded reference to the service
            // object.
            return new TelemetryalerteriProxy(id, ch, brokers);
        }

        /// <summary>
        /// Create an instance of a TelemetryalerteriStub object.
        /// May be overridden to return a custom version.
        /// </summary>
        /// <param name="id">The id of the object.</param>
        /// <param name="instance">The implementing server object.</param>
        /// <param name="ch">The connection handler.</param>
        /// <param name="brokers">Broker instance.</param>
        public virtual Ixvera.Proglibs.Ipc2.IStub MakeTelemetryalerteriStub(object key, int id,
            Ixvera.Proglibs.Ipc2.ConnectionHandler ch,
            IInterfaceBrokers brokers,
            ITelemetryalerteri instance)
        {
            // Called by the connector at registration and by the marshaller whenever the service
            // object is sent back to a client.
            return new TelemetryalerteriStub(key, id, ch, brokers, instance);
        }

        /// <summary>
        /// Retrieve an interface for the implementing server object from a stub.
        /// </summary>
        /// <param name="stub">The stub for the object.</param>
        public virtual ITelemetryalerteri GetTelemetryalerteriInstance(Ixvera.Proglibs.Ipc2.IStub stub)
        {
            // Same rule as for settings: the stub must be a TelemetryalerteriStub or this throws.
            return (stub as TelemetryalerteriStub).Instance;
        }
    }
}
