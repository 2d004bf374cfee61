// Stand-in for the Ixvera IPC runtime (Ixvera.Proglibs.Ipc2): only the members this interface calls.
namespace Ixvera.Proglibs.Ipc2
{
    using System.IO;

    /// <summary>
    /// One message buffer, with a writer and a reader over it.
    /// </summary>
    public class ByteStream
    {
        internal ByteStream(MemoryStream buffer)
        {
            Buffer = buffer;
            Writer = new BinaryWriter(buffer);
            Reader = new BinaryReader(buffer);
        }

        internal MemoryStream Buffer { get; }

        public BinaryWriter Writer { get; }

        public BinaryReader Reader { get; }
    }
}
