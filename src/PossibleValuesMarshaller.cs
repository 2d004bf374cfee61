/*
 * Sends PossibleValues by value in the same wire form as a list of keys: a 4-byte count followed
 * by each string. SizeOf, Encode and Decode therefore all hand the Values list to
 * SettingKeysMarshaller.
 */
namespace Ixvera.IFace.Telemetryalerteri
{
    using Ixvera.Proglibs.Ipc2;
    using System.IO;

    /// <summary>
    /// Encodes the possible values as their list of strings.
    /// </summary>
    public static class PossibleValuesMarshaller
    {
        public static int SizeOf(PossibleValues value)
        {
            return SettingKeysMarshaller.SizeOf(value.Values);
        }

        public static void Encode(BinaryWriter toSend, PossibleValues value, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            SettingKeysMarshaller.Encode(toSend, value.Values, ch, brokers);
        }

        public static PossibleValues Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            // The receiver gets a new object and list, so changing it does not change the sender's
            // copy.
            return new PossibleValues() { Values = SettingKeysMarshaller.Decode(data, ch, brokers) };
        }
    }
}
