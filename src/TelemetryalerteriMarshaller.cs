/*
 * Passes ITelemetryalerteri objects by reference as a single Int32 stub id, the same way
 * SettingsMarshaller does for ISettings. The connector uses it to send the root object in the
 * CONNECT reply, and to turn that reply into a client proxy.
 */
namespace Ixvera.IFace.Telemetryalerteri
{
    public static class TelemetryalerteriMarshaller
    {
        public static int SizeOf(ITelemetryalerteri value)
        {
            // Four bytes, the size of the Int32 id, whatever the value.
            return 4;
        }

        public static void Encode(System.IO.BinaryWriter toSend, ITelemetryalerteri telemetryalerteri, 
                Ixvera.Proglibs.Ipc2.ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            //We need to check that the value passed through is not really a proxy,
            //and hence we would actually be passing its proxied value, not the proxy.
            if (!ch.IsServer)
            {
                toSend.Write((telemetryalerteri as Ixvera.Proglibs.Ipc2.IProxy).StubId);
                return;
            }
            // On the server, the broker wraps the object in a TelemetryalerteriStub, and that
            // stub's Id is written.
            Ixvera.Proglibs.Ipc2.IStub stub = ch.GetOrCreateStub(telemetryalerteri, typeof(ITelemetryalerteri), (key, id, handler) =>
                {
                    return brokers.Telemetryalerteri.MakeTelemetryalerteriStub(key, id, handler, brokers, telemetryalerteri);
                });
            toSend.Write(stub.Id);
        }

        public static ITelemetryalerteri Decode(System.IO.BinaryReader data, Ixvera.Proglibs.Ipc2.ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            ITelemetryalerteri value = null;
            var stubId = data.ReadInt32();
            if (!ch.IsServer)
            {
                // On the client, the id maps to a proxy that the handler looks up or builds with
                // the broker factory.
                value = ch.GetOrCreateProxy(stubId, (id, handler) =>
                    {
                        return brokers.Telemetryalerteri.MakeTelemetryalerteriProxy(id, handler, brokers);
                    }) as ITelemetryalerteri;
            }
            else
            {
                // On the server, the id names a stub this side created, and the instance it wraps
                // is returned.
                var stub = ch.GetStub(stubId);
                value = brokers.Telemetryalerteri.GetTelemetryalerteriInstance(stub);
            }
            return value;
        }
    }
}
