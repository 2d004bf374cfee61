namespace Ixvera.IFace.Telemetryalerteri
{
    using Ixvera.Proglibs.Dus;
    using Ixvera.Proglibs.Ipc2;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Server-side dispatcher that decodes requests for one ISettings instance and calls it.
    /// </summary>
    internal class SettingsStub : IStub
    {
        private readonly byte mModuleId;
        private readonly ConnectionHandler mConnection;
        private readonly IInterfaceBrokers mBrokers;

        #region Private
        /// <summary>
        /// Starts at one for the proxy that created the first reference.
        /// </summary>
        private Int32 mReferenceCount = 1;
        internal SettingsStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, ISettings instance)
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
        internal ISettings Instance{ get; }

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
            // The module byte is read only to move the reader past it; the stub id was consumed
            // before Receive.
            ByteMarshaller.Decode(data.Reader, ch); //Decode moduleId
            Int32 functionId = IntMarshaller.Decode(data.Reader, ch);
            FunctionID function = (FunctionID)functionId;
            switch(function)
            {
            case FunctionID.SETTINGS__REMOVE_REF:
            {
                Int32 amount = IntMarshaller.Decode(data.Reader, ch);
                // Goes through the connection so the stub can be dropped when the count reaches
                // zero.
                DecreaseReferenceCountLocked(amount);
                // An empty reply still has to be sent so the proxy's Send returns.
                _responseBuffer = ch.Allocate(0);
                ch.Free(data);
            }
            break;
            case FunctionID.SETTINGS_GET_SETTING:
            {
                // Arguments are decoded before the request buffer is freed, because they are read
                // from it.
                List<String> keys = SettingKeysMarshaller.Decode(data.Reader, ch, mBrokers);
                // The rest of the function was left in clear text to allow function arguments to
                // be destroyed/deallocated.
                 ch.Free(data);
                // Call the requested function, based on what we find in the message.
                List<SettingItem> _return_value = Instance.GetSetting(keys);
                // Allocate a buffer in which to send our response.
                Int32 _bs__messageSize = 0;
                // The size is computed from the result before allocating, so the encoder fits
                // exactly.
                _bs__messageSize += SettingItemsMarshaller.SizeOf(_return_value);
                _responseBuffer = ch.Allocate(_bs__messageSize);
                // Encode the appropriate return values
                SettingItemsMarshaller.Encode(_responseBuffer.Writer, _return_value, ch, mBrokers);
            }
            break;
            case FunctionID.SETTINGS_SET_SETTING:
            {
                List<SettingItem> items = SettingItemsMarshaller.Decode(data.Reader, ch, mBrokers);
                // The rest of the function was left in clear text to allow function arguments to
                // be destroyed/deallocated.
                 ch.Free(data);
                // Call the requested function, based on what we find in the message.
                 Instance.SetSetting(items);
                // Allocate a buffer in which to send our response.
                // A zero-length reply serves only to acknowledge a void call.
                _responseBuffer = ch.Allocate(0);
            }
            break;
            case FunctionID.SETTINGS_GET_POSSIBLE_VALUES:
            {
                String key = StringMarshaller.Decode(data.Reader, ch);
                // The rest of the function was left in clear text to allow function arguments to
                // be destroyed/deallocated.
                 ch.Free(data);
                // Call the requested function, based on what we find in the message.
                PossibleValues _return_value = Instance.GetPossibleValues(key);
                // Allocate a buffer in which to send our response.
                Int32 _bs__messageSize = 0;
                _bs__messageSize += PossibleValuesMarshaller.SizeOf(_return_value);
                _responseBuffer = ch.Allocate(_bs__messageSize);
                // Encode the appropriate return values
                PossibleValuesMarshaller.Encode(_responseBuffer.Writer, _return_value, ch, mBrokers);
            }
            break;
            default:
            // An unknown function id is fatal rather than answered.
            Dus.Fatal("Unsupported method: " + functionId);
            break;
            }
            return _responseBuffer;
        }

        public void IncreaseReferenceCount()
        {
            // Not locked; callers go through the connection handler.
            ++mReferenceCount;
        }

        public int DecreaseReferenceCount(int amount)
        {
            mReferenceCount -= amount;
            // Going below zero means more releases than references, which breaks the lifetime
            // count.
            Dus.Assert(mReferenceCount >= 0, "Negative reference count");
            return mReferenceCount;
        }
        private void DecreaseReferenceCountLocked(Int32 amount)
        {
            mConnection.DecreaseStubReferenceCount(this, amount, typeof(ISettings));
        }
        #endregion
    }
}
