/*
 * Client-side ITelemetryalerteri. GetSettingsServer sends a name in a request headed by stub id,
 * module id and function id. It decodes the reply through SettingsMarshaller into a SettingsProxy
 * bound to the same handler. Reference counting, release on finalisation and GC.KeepAlive work as
 * in SettingsProxy, with this interface's own REMOVE_REF function id. The proxy also exposes its
 * ConnectionHandler so the connector can disconnect it.
 */
namespace Ixvera.IFace.Telemetryalerteri
{
    using Ixvera.Proglibs.Dus;
    using Ixvera.Proglibs.Ipc2;
    using System;

    internal class TelemetryalerteriProxy : ITelemetryalerteri, IProxy
    {
        private bool mDisposed = false;
        private ConnectionHandler mConnectionHandler;
        private readonly IInterfaceBrokers mBrokers;
        private byte mModuleId;

        public int StubId { get; }
        /// <summary>
        /// Counts one reference for the proxy's creation; IncreaseReferenceCount raises it, and the
        /// full total is sent on release.
        /// </summary>
        private Int32 mReferenceCount = 1;

        internal TelemetryalerteriProxy(int stubId, ConnectionHandler connectionHandler, IInterfaceBrokers brokers)
        {
            StubId = stubId;
            mConnectionHandler = connectionHandler;
            mBrokers = brokers;
            mModuleId = mConnectionHandler.GetModuleId("telemetryalerteri");
        }

        /// <summary>
        /// Releases on collection if nothing released earlier. Exceptions are caught because an
        /// exception escaping a finaliser ends the process.
        /// </summary>
        ~TelemetryalerteriProxy()
        {
            try
            {
                if (!mDisposed)
                {
                    ReleaseReferences();
                }
            }
            catch (Exception) {}
        }

        public void ReleaseReferences()
        {
            // Set before sending, so a failing send does not lead the finaliser to try again.
            mDisposed = true;
            if (mConnectionHandler.IsConnected)
            {
                // Trust that the server handles all releases if not connected
                var releaseStream = mConnectionHandler.Allocate(13);
                // The 13 bytes are the 9-byte header plus the Int32 amount, for example 2 after
                // one IncreaseReferenceCount.
                IntMarshaller.Encode(releaseStream.Writer, this.StubId, mConnectionHandler);
                ByteMarshaller.Encode(releaseStream.Writer, this.mModuleId, mConnectionHandler);
                IntMarshaller.Encode(releaseStream.Writer, (Int32)FunctionID.TELEMETRYALERTERI__REMOVE_REF, mConnectionHandler);
                IntMarshaller.Encode(releaseStream.Writer, mReferenceCount, mConnectionHandler); // amount
                var returnStream = mConnectionHandler.Send(releaseStream);
                mConnectionHandler.Free(returnStream);
            }
            // Runs even when disconnected, so the handler forgets this id either way.
            mConnectionHandler.RemoveProxy(this.StubId);
        }
        public void IncreaseReferenceCount()
        {
            lock(this)
            {
                mReferenceCount++;
            }
        }
        /// <summary>
        /// TelemetryalerteriConnector.Disconnect uses this to find the connection to close.
        /// </summary>
        public ConnectionHandler GetConnectionHandler()
        {
            return mConnectionHandler;
        }
        public ISettings GetSettingsServer(String name)
        {
            // The message is the 9-byte header plus the encoded name.
            Int32 messageSize = 9;
            messageSize += StringMarshaller.SizeOf(name);
            ByteStream _bs__messageBuffer = mConnectionHandler.Allocate(messageSize);
            IntMarshaller.Encode(_bs__messageBuffer.Writer, this.StubId, mConnectionHandler);
            ByteMarshaller.Encode(_bs__messageBuffer.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(_bs__messageBuffer.Writer, (Int32)FunctionID.TELEMETRYALERTERI_GET_SETTINGS_SERVER, mConnectionHandler);
            StringMarshaller.Encode(_bs__messageBuffer.Writer, name, mConnectionHandler);
            var _bs__messageFromServer = mConnectionHandler.Send(_bs__messageBuffer);
#pragma warning disable 0472 // Possible compare between non-nullable type and null
            Dus.Assert(_bs__messageFromServer != null, "The connection was lost unexpectedly during method call but 'Telemetryalerteri.GetSettingsServer' has a return value or out params!");
#pragma warning restore 0472
            // Make the return variable(s).
            ISettings _return_value = null;
            // On the client, this yields a SettingsProxy for the returned stub id, sharing
            // mConnectionHandler and mBrokers.
            _return_value = SettingsMarshaller.Decode(_bs__messageFromServer.Reader, mConnectionHandler, mBrokers);
            // The reply is freed and the proxy kept alive only after decoding, so a REMOVE_REF
            // from the finaliser cannot overtake this call.
            mConnectionHandler.Free(_bs__messageFromServer);
            // The rest of the function was left in clear text to allow function arguments to
            // be destroyed/deallocated.
            GC.KeepAlive(this);
            return _return_value;
        }
    }
}
