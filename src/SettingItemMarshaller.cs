/*
 * Serialises a SettingItem as its Key string followed by its Value string, using StringMarshaller
 * for sizing, writing and reading.
 */
namespace Ixvera.IFace.Telemetryalerteri
{
    using Ixvera.Proglibs.Ipc2;
    using System.IO;

    public static class SettingItemMarshaller
    {
        /// <summary>
        /// The buffer size is the sum of both encoded strings and must agree with what Encode
        /// writes.
        /// </summary>
        public static int SizeOf(SettingItem value)
        {
            int size = 0;
            size += StringMarshaller.SizeOf(value.Key);
            size += StringMarshaller.SizeOf(value.Value);
            return size;
        }
        public static void Encode(BinaryWriter toSend, SettingItem item, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            StringMarshaller.Encode(toSend, item.Key, ch);
            StringMarshaller.Encode(toSend, item.Value, ch);
        }

        /// <summary>
        /// Object initialisers run in order, so Key is read before Value, matching Encode's write
        /// order.
        /// </summary>
        public static SettingItem Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            return new SettingItem()
            {
                Key = StringMarshaller.Decode(data, ch),
                Value = StringMarshaller.Decode(data, ch)
            };
        }
    }
}
