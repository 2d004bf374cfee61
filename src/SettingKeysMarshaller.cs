/*
 * Encodes a list of strings as a 4-byte count followed by each string in the StringMarshaller
 * form: the UTF-8 byte count, then the bytes, with null written as -1. Decode reads the strings
 * back in order, so null entries survive the round trip. SizeOf sums the same parts, so a buffer
 * can be sized before encoding.
 */
namespace Ixvera.IFace.Telemetryalerteri
{
    using Ixvera.Proglibs.Ipc2;
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// Encodes a list of keys as its count followed by each string.
    /// </summary>
    public static class SettingKeysMarshaller
    {
        public static int SizeOf(List<String> value)
        {
            int size = 4;
            foreach (String key in value)
            {
                // For ["é", null, ""] the total is 4 + (4+2) + 4 + 4 = 18, because "é" is two
                // UTF-8 bytes.
                size += StringMarshaller.SizeOf(key);
            }
            return size;
        }

        public static void Encode(BinaryWriter toSend, List<String> value, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            toSend.Write(value.Count);
            foreach (String key in value)
            {
                StringMarshaller.Encode(toSend, key, ch);
            }
        }

        public static List<String> Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            int count = data.ReadInt32();
            // A count of 0 gives an empty list. A negative count throws from the List constructor.
            List<String> value = new List<String>(count);
            for (int i = 0; i < count; i++)
            {
                value.Add(StringMarshaller.Decode(data, ch));
            }
            return value;
        }
    }
}
