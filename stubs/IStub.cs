// Stand-in for the Ixvera IPC runtime (Ixvera.Proglibs.Ipc2): only the members this interface calls.
namespace Ixvera.Proglibs.Ipc2
{
    /// <summary>
    /// Server-side object that decodes the requests for one object and calls it.
    /// </summary>
    public interface IStub
    {
        int Id { get; }

        /// <summary>
        /// The object the stub was made for.
        /// </summary>
        object Key { get; }

        /// <summary>
        /// Handles a request whose stub id has been read, and returns the reply.
        /// </summary>
        ByteStream Receive(ByteStream data, ConnectionHandler ch);

        void IncreaseReferenceCount();

        /// <summary>
        /// Returns the count that is left.
        /// </summary>
        int DecreaseReferenceCount(int amount);
    }
}
