/*
 * Passes ISettings objects across the connection by reference: only an Int32 stub id goes on the
 * wire. On the server, encoding wraps the object in a stub and decoding unwraps a stub back into
 * the object. On the client, encoding writes a proxy's StubId and decoding maps a received id onto
 * a proxy built through the broker.
 */
namespace Ixvera.IFace.Telemetryalerteri
{
    public static class SettingsMarshaller
    {
        public static int SizeOf(ISettings value)
        {
            // The encoded form is one Int32 id written with BinaryWriter.Write(int), so it takes
            // four bytes whatever the value.
            return 4;
        }

        public static void Encode(System.IO.BinaryWriter toSend, ISettings settings, 
                Ixvera.Proglibs.Ipc2.ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            //We need to check that the value passed through is not really a proxy,
            //and hence we would actually be passing its proxied value, not the proxy.
            if (!ch.IsServer)
            {
                toSend.Write((settings as Ixvera.Proglibs.Ipc2.IProxy).StubId);
                return;
            }
            // The factory lambda builds a SettingsStub around settings through the broker when the
            // handler needs one; that stub's Id is what gets written.
            Ixvera.Proglibs.Ipc2.IStub stub = ch.GetOrCreateStub(settings, typeof(ISettings), (key, id, handler) =>
                {
                    return brokers.Telemetryalerteri.MakeSettingsStub(key, id, handler, brokers, settings);
                });
            toSend.Write(stub.Id);
        }

        public static ISettings Decode(System.IO.BinaryReader data, Ixvera.Proglibs.Ipc2.ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            ISettings value = null;
            var stubId = data.ReadInt32();
            if (!ch.IsServer)
            {
                value = ch.GetOrCreateProxy(stubId, (id, handler) =>
                    {
                        return brokers.Telemetryalerteri.MakeSettingsProxy(id, handler, brokers);
                    }) as ISettings;
            }
            else
            {
                // On the server, an id names a stub this side created, so the real implementation
                // is unwrapped instead of a proxy being built.
                var stub = ch.GetStub(stubId);
                value = brokers.Telemetryalerteri.GetSettingsInstance(stub);
            }
            return value;
        }
    }
}
