/*
 * Client-side ISettings that turns each call into a request message and sends it through the
 * ConnectionHandler. The message is a header of stub id, module id byte and function id, followed
 * by the marshalled arguments. The reply is decoded into the return value and then freed. The
 * proxy also counts the references handed to it. On release or finalisation it reports that count
 * to the server stub in a REMOVE_REF message, then drops itself from the handler.
 */
namespace Ixvera.IFace.Telemetryalerteri
{
    using Ixvera.Proglibs.Dus;
    using Ixvera.Proglibs.Ipc2;
    using System;
    using System.Collections.Generic;

    internal class SettingsProxy : ISettings, IProxy
    {
        /// <summary>
        /// Set by ReleaseReferences so the finaliser does not release a second time.
        /// </summary>
        private bool mDisposed = false;
        private ConnectionHandler mConnectionHandler;
        private readonly IInterfaceBrokers mBrokers;
        /// <summary>
        /// Looked up once from the handler and sent in the header of every request.
        /// </summary>
        private byte mModuleId;

        public int StubId { get; }
        /// <summary>
        /// Starts at 1 for the reference that created the proxy. Each IncreaseReferenceCount adds
        /// one, and the whole total is released in a single message.
        /// </summary>
        private Int32 mReferenceCount = 1;

        internal SettingsProxy(int stubId, ConnectionHandler connectionHandler, IInterfaceBrokers brokers)
        {
            StubId = stubId;
            mConnectionHandler = connectionHandler;
            mBrokers = brokers;
            mModuleId = mConnectionHandler.GetModuleId("telemetryalerteri");
        }

        /// <summary>
        /// Runs ReleaseReferences if nothing did so explicitly. Exceptions are swallowed because
        /// one escaping a finaliser ends the process.
        /// </summary>
        ~SettingsProxy()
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
            // Marked first, so the finaliser skips the release even if the send below throws.
            mDisposed = true;
            if (mConnectionHandler.IsConnected)
            {
                // Trust that the server handles all releases if not connected
                var releaseStream = mConnectionHandler.Allocate(13);
                // The 13 bytes are the 9-byte header plus the Int32 amount. The amount is the
                // whole accumulated count, for example 3 after two IncreaseReferenceCount calls.
                IntMarshaller.Encode(releaseStream.Writer, this.StubId, mConnectionHandler);
                ByteMarshaller.Encode(releaseStream.Writer, this.mModuleId, mConnectionHandler);
                IntMarshaller.Encode(releaseStream.Writer, (Int32)FunctionID.SETTINGS__REMOVE_REF, mConnectionHandler);
                IntMarshaller.Encode(releaseStream.Writer, mReferenceCount, mConnectionHandler); // amount
                // The reply carries no data and is freed at once.
                var returnStream = mConnectionHandler.Send(releaseStream);
                mConnectionHandler.Free(returnStream);
            }
            // The handler drops its entry for this id whether or not the message was sent.
            mConnectionHandler.RemoveProxy(this.StubId);
        }
        public void IncreaseReferenceCount()
        {
            // Locked so that concurrent increments are not lost.
            lock(this)
            {
                mReferenceCount++;
            }
        }
        public List<SettingItem> GetSetting(List<String> keys)
        {
            // The 9 bytes are the header: the Int32 stub id, the module id byte and the Int32
            // function id. The encoded key list is added on top.
            Int32 messageSize = 9;
            messageSize += SettingKeysMarshaller.SizeOf(keys);
            ByteStream _bs__messageBuffer = mConnectionHandler.Allocate(messageSize);
            IntMarshaller.Encode(_bs__messageBuffer.Writer, this.StubId, mConnectionHandler);
            ByteMarshaller.Encode(_bs__messageBuffer.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(_bs__messageBuffer.Writer, (Int32)FunctionID.SETTINGS_GET_SETTING, mConnectionHandler);
            SettingKeysMarshaller.Encode(_bs__messageBuffer.Writer, keys, mConnectionHandler, mBrokers);
            // A null reply means the connection was lost; the assert below reports it, because
            // this call needs a return value.
            var _bs__messageFromServer = mConnectionHandler.Send(_bs__messageBuffer);
#pragma warning disable 0472 // Possible compare between non-nullable type and null
            Dus.Assert(_bs__messageFromServer != null, "The connection was lost unexpectedly during method call but 'Settings.GetSetting' has a return value or out params!");
#pragma warning restore 0472
            // Make the return variable(s).
            List<SettingItem> _return_value;
            // The list is decoded before Free, since freeing releases the reply buffer.
            _return_value = SettingItemsMarshaller.Decode(_bs__messageFromServer.Reader, mConnectionHandler, mBrokers);
            // The reply is freed and the proxy kept reachable up to this point, so the finaliser
            // cannot send REMOVE_REF while the call is still in flight.
            mConnectionHandler.Free(_bs__messageFromServer);
            // The rest of the function was left in clear text to allow function arguments to
            // be destroyed/deallocated.
            GC.KeepAlive(this);
            return _return_value;
        }
        public void SetSetting(List<SettingItem> items)
        {
            // Uses the same 9-byte header as GetSetting, followed by the encoded item list.
            Int32 messageSize = 9;
            messageSize += SettingItemsMarshaller.SizeOf(items);
            ByteStream _bs__messageBuffer = mConnectionHandler.Allocate(messageSize);
            IntMarshaller.Encode(_bs__messageBuffer.Writer, this.StubId, mConnectionHandler);
            ByteMarshaller.Encode(_bs__messageBuffer.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(_bs__messageBuffer.Writer, (Int32)FunctionID.SETTINGS_SET_SETTING, mConnectionHandler);
            SettingItemsMarshaller.Encode(_bs__messageBuffer.Writer, items, mConnectionHandler, mBrokers);
            var _bs__messageFromServer = mConnectionHandler.Send(_bs__messageBuffer);
            // The reply to a void call is an empty acknowledgement, so there is nothing to decode
            // and no null check; it is freed at once.
            mConnectionHandler.Free(_bs__messageFromServer);
            // The rest of the function was left in clear text to allow function arguments to
            // be destroyed/deallocated.
            GC.KeepAlive(this);
        }
        public PossibleValues GetPossibleValues(String key)
        {
            Int32 messageSize = 9;
            // The only argument is one string, added to the 9-byte header.
            messageSize += StringMarshaller.SizeOf(key);
            ByteStream _bs__messageBuffer = mConnectionHandler.Allocate(messageSize);
            IntMarshaller.Encode(_bs__messageBuffer.Writer, this.StubId, mConnectionHandler);
            ByteMarshaller.Encode(_bs__messageBuffer.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(_bs__messageBuffer.Writer, (Int32)FunctionID.SETTINGS_GET_POSSIBLE_VALUES, mConnectionHandler);
            StringMarshaller.Encode(_bs__messageBuffer.Writer, key, mConnectionHandler);
            var _bs__messageFromServer = mConnectionHandler.Send(_bs__messageBuffer);
#pragma warning disable 0472 // Possible compare between non-nullable type and null
            Dus.Assert(_bs__messageFromServer != null, "The connection was lost unexpectedly during method call but 'Settings.GetPossibleValues' has a return value or out params!");
#pragma warning restore 0472
            // Make the return variable(s).
            PossibleValues _return_value;
            // PossibleValuesMarshaller reads the server's reply, and the buffer is freed only
            // after that.
            _return_value = PossibleValuesMarshaller.Decode(_bs__messageFromServer.Reader, mConnectionHandler, mBrokers);
            mConnectionHandler.Free(_bs__messageFromServer);
            // The rest of the function was left in clear text to allow function arguments to
            // be destroyed/deallocated.
            GC.KeepAlive(this);
            return _return_value;
        }
    }
}
