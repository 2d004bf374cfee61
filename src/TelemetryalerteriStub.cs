namespace Ixvera.IFace.Telemetryalerteri
{
    using Ixvera.Proglibs.Dus;
    using Ixvera.Proglibs.Ipc2;
    using System;

    /// <summary>
    /// Server-side dispatcher for the root service, including the connect handshake.
    /// </summary>
    internal class TelemetryalerteriStub : IStub
    {
        private readonly byte mModuleId;
        private readonly ConnectionHandler mConnection;
        private readonly IInterfaceBrokers mBrokers;
        /// <summary>
        /// Sent in the connect reply and compared against the client's own version string.
        /// </summary>
        private const string SERVER_VERSION = "1.0.0";

        #region Private
        private Int32 mReferenceCount = 1;
        internal TelemetryalerteriStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, ITelemetryalerteri instance)
        {
            this.mModuleId = ch.GetModuleId("telemetryalerteri");
            this.Key = key;
            Id = id;
            mConnection = ch;
            mBrokers = brokers;
            this.Instance = instance;
        }
        #endregion

        /// <summary>
        /// Gets the instance that the stub handles.
        /// </summary>
        internal ITelemetryalerteri Instance{ get; }

        #region Internal Management Functionality
        /// <summary>
        /// Gets the id for this stub.
        /// </summary>
        public int Id{ get; }

        /// <summary>
        /// Gets the key for this stub.
        /// </summary>
        public object Key{ get; }

        /// <summary>
        /// Flag to decide whether or not this call should be logged in case
        /// of debugging.
        /// </summary>
        /// <returns>true to log</returns>
        public bool LogCall(int methodId)
        {
            return true;
        }


        /// <summary>
        /// Receive a service request.
        /// </summary>
        public ByteStream Receive(ByteStream data, Ixvera.Proglibs.Ipc2.ConnectionHandler ch)
        {
            ByteStream _responseBuffer = null;
            ByteMarshaller.Decode(data.Reader, ch); //Decode moduleId
            Int32 functionId = IntMarshaller.Decode(data.Reader, ch);
            FunctionID function = (FunctionID)functionId;
            switch(function)
            {
            case FunctionID.TELEMETRYALERTERI__CONNECT:
            {
                // Allocate a buffer in which to send our response.
                Int32 _bs__messageSize = 0;
                // 4 bytes for the reference plus the encoded version string.
                _bs__messageSize += TelemetryalerteriMarshaller.SizeOf(this.Instance);
                _bs__messageSize += StringMarshaller.SizeOf(SERVER_VERSION);
                _responseBuffer = ch.Allocate(_bs__messageSize);
                // Freed before encoding because connect has no arguments to read.
                ch.Free(data);
                // Encode the appropriate return values
                TelemetryalerteriMarshaller.Encode(_responseBuffer.Writer, this.Instance, ch, mBrokers);
                StringMarshaller.Encode(_responseBuffer.Writer, SERVER_VERSION, ch);
            }
            break;
            case FunctionID.TELEMETRYALERTERI__REMOVE_REF:
            {
                Int32 amount = IntMarshaller.Decode(data.Reader, ch);
                // Lets the connection drop the stub when its count reaches zero.
                DecreaseReferenceCountLocked(amount);
                _responseBuffer = ch.Allocate(0);
                ch.Free(data);
            }
            break;
            case FunctionID.TELEMETRYALERTERI_GET_SETTINGS_SERVER:
            {
                String name = StringMarshaller.Decode(data.Reader, ch);
                // The rest of the function was left in clear text to allow function arguments to
                // be destroyed/deallocated.
                 ch.Free(data);
                // Call the requested function, based on what we find in the message.
                ISettings _return_value = Instance.GetSettingsServer(name);
                // Allocate a buffer in which to send our response.
                Int32 _bs__messageSize = 0;
                // Always 4 bytes, since a settings server is sent as a stub id.
                _bs__messageSize += SettingsMarshaller.SizeOf(_return_value);
                _responseBuffer = ch.Allocate(_bs__messageSize);
                // Encode the appropriate return values
                SettingsMarshaller.Encode(_responseBuffer.Writer, _return_value, ch, mBrokers);
            }
            break;
            default:
            Dus.Fatal("Unsupported method: " + functionId);
            break;
            }
            return _responseBuffer;
        }

        public void IncreaseReferenceCount()
        {
            ++mReferenceCount;
        }

        public int DecreaseReferenceCount(int amount)
        {
            mReferenceCount -= amount;
            // A count below zero means more releases than references.
            Dus.Assert(mReferenceCount >= 0, "Negative reference count");
            return mReferenceCount;
        }
        private void DecreaseReferenceCountLocked(Int32 amount)
        {
            mConnection.DecreaseStubReferenceCount(this, amount, typeof(ITelemetryalerteri));
        }
        #endregion
    }
}
