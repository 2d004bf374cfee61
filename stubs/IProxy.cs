// Stand-in for the Ixvera IPC runtime (Ixvera.Proglibs.Ipc2): only the members this interface calls.
namespace Ixvera.Proglibs.Ipc2
{
    /// <summary>
    /// Client-side object that forwards calls to the stub with the id StubId.
    /// </summary>
    public interface IProxy
    {
        int StubId { get; }

        /// <summary>
        /// Tells the server that this proxy holds no more references to its stub.
        /// </summary>
        void ReleaseReferences();

        void IncreaseReferenceCount();
    }
}
