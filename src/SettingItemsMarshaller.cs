/*
 * Writes a list of setting items as a 4-byte count followed by each item in list order, with
 * SettingItemMarshaller encoding each item. Decode reads the items back in that same order. SizeOf
 * adds up the same parts, so its result matches the bytes Encode writes.
 */
namespace Ixvera.IFace.Telemetryalerteri
{
    using Ixvera.Proglibs.Ipc2;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// Encodes a list of setting items as its count followed by each item.
    /// </summary>
    public static class SettingItemsMarshaller
    {
        public static int SizeOf(List<SettingItem> value)
        {
            // 4 bytes for the Int32 count, so an empty list takes 4 bytes.
            int size = 4;
            foreach (SettingItem item in value)
            {
                size += SettingItemMarshaller.SizeOf(item);
            }
            return size;
        }

        public static void Encode(BinaryWriter toSend, List<SettingItem> value, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            toSend.Write(value.Count);
            foreach (SettingItem item in value)
            {
                SettingItemMarshaller.Encode(toSend, item, ch, brokers);
            }
        }

        public static List<SettingItem> Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            // The count from the wire becomes the list capacity. A negative count makes the List
            // constructor throw ArgumentOutOfRangeException.
            int count = data.ReadInt32();
            List<SettingItem> value = new List<SettingItem>(count);
            for (int i = 0; i < count; i++)
            {
                value.Add(SettingItemMarshaller.Decode(data, ch, brokers));
            }
            return value;
        }
    }
}
