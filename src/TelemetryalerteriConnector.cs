/*
 * Static entry point for both sides of the TELEMETRYALERTERI service. A server registers its
 * ITelemetryalerteri along with a factory that builds a TelemetryalerteriStub through the broker.
 * A client opens a connection and sends a CONNECT request addressed to stub id 0. It decodes the
 * reply into a proxy plus the server's version string, which is asserted to equal CLIENT_VERSION.
 * Every call goes through one shared static connector instance.
 */
namespace Ixvera.IFace.Telemetryalerteri
{
    using Ixvera.Proglibs.Dus;
    using Ixvera.Proglibs.Ipc2;

    public class TelemetryalerteriConnector : Connector
    {
        /// <summary>
        /// Compared with the version string the server returns on connect.
        /// </summary>
        private const string CLIENT_VERSION = "1.0.0";

        /// <summary>
        /// These overloads default allowRemote to false and brokers to a new InterfaceBrokers.
        /// </summary>
        public static void RegisterServer(ITelemetryalerteri instance)
        {
            RegisterServerUsingBrokers(instance, false, new InterfaceBrokers());
        }

        public static void RegisterServer(ITelemetryalerteri instance, bool allowRemote)
        {
            RegisterServerUsingBrokers(instance, allowRemote, new InterfaceBrokers());
        }

        public static void RegisterServerUsingBrokers(ITelemetryalerteri instance, IInterfaceBrokers brokers)
        {
            RegisterServerUsingBrokers(instance, false, brokers);
        }

        public static void RegisterServerUsingBrokers(ITelemetryalerteri instance, bool allowRemote, IInterfaceBrokers brokers)
        {
            // The checksum and dependency list are set before registration. RegisterServerImpl
            // receives a factory that builds the stub around instance through the broker.
            sInstance.SetProtocolChksum("ECCA9AD02148C02F0EE0FCA0EC3F8B3A");
            System.Collections.Generic.List<string> dependencies = new System.Collections.Generic.List<string>();
            dependencies.Add("telemetryalerteri");
            sInstance.RegisterServerImpl("TELEMETRYALERTERI", allowRemote, typeof(ITelemetryalerteri), instance, (key, id, ch) =>
                {
                    return brokers.Telemetryalerteri.MakeTelemetryalerteriStub(key, id, ch, brokers, instance);
                }, dependencies);
        }

        public static void UnregisterServer()
        {
            sInstance.UnregisterServerImpl();
        }

        /// <summary>
        /// With no host given, null is passed through to ConnectImpl.
        /// </summary>
        public static ITelemetryalerteri Connect()
        {
            return ConnectUsingBrokers(null, new InterfaceBrokers());
        }

        public static ITelemetryalerteri Connect(string host)
        {
            return ConnectUsingBrokers(host, new InterfaceBrokers());
        }

        public static ITelemetryalerteri ConnectUsingBrokers(IInterfaceBrokers brokers)
        {
            return ConnectUsingBrokers(null, brokers);
        }

        public static ITelemetryalerteri ConnectUsingBrokers(string host, IInterfaceBrokers brokers)
        {
            System.Collections.Generic.List<string> dependencies = new System.Collections.Generic.List<string>();
            dependencies.Add("telemetryalerteri");
            ConnectionHandler ch = sInstance.ConnectImpl("TELEMETRYALERTERI", host, dependencies);
            // The 9 bytes hold stub id 0, module id 0 and the CONNECT function id.
            ByteStream connectRequest = ch.Allocate(9);
            IntMarshaller.Encode(connectRequest.Writer, 0, ch);
            ByteMarshaller.Encode(connectRequest.Writer, (byte)0 /*module ID*/, ch);
            IntMarshaller.Encode(connectRequest.Writer, (int)FunctionID.TELEMETRYALERTERI__CONNECT, ch);
            ByteStream connectReply = ch.Send(connectRequest, true);
            // The reply holds the server root object's stub id, decoded here into a
            // TelemetryalerteriProxy, followed by the server version string. Both are read before
            // the buffer is freed.
            ITelemetryalerteri p = TelemetryalerteriMarshaller.Decode(connectReply.Reader, ch, brokers);
            string serverVersion = StringMarshaller.Decode(connectReply.Reader, ch);
            ch.Free(connectReply);
            // The version check runs after the reply is freed, on the string that was already
            // decoded.
            Dus.Assert(serverVersion == CLIENT_VERSION, "Server version differs from client version (" + serverVersion + " != " + CLIENT_VERSION + ")");
            return p;
        }

        /// <summary>
        /// The cast expects the proxy that Connect returned, since only TelemetryalerteriProxy
        /// exposes its connection handler.
        /// </summary>
        public static void Disconnect(ITelemetryalerteri connectorProxy)
        {
            sInstance.DisconnectImpl((connectorProxy as TelemetryalerteriProxy).GetConnectionHandler());
        }

        /// <summary>
        /// Shared by every static method above and created once, when the type is initialised.
        /// </summary>
        private static TelemetryalerteriConnector sInstance = new TelemetryalerteriConnector();
    }
}
