// Stand-in for the Ixvera IPC runtime (Ixvera.Proglibs.Dus): only the members this interface calls.
namespace Ixvera.Proglibs.Dus
{
    using System;

    /// <summary>
    /// Assertions and fatal errors.
    /// </summary>
    public static class Dus
    {
        /// <summary>
        /// Writes the message to standard error when the condition is false, and goes on.
        /// </summary>
        public static void Assert(bool condition, string message)
        {
            if (!condition)
            {
                Console.Error.WriteLine("Assertion failed: " + message);
            }
        }

        /// <summary>
        /// Stops the current work by throwing.
        /// </summary>
        public static void Fatal(string message)
        {
            throw new InvalidOperationException(message);
        }
    }
}
