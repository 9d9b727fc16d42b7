// Stand-in for the ASCOM platform's assemblies, which no package registry here serves. It holds
// only what this library uses: ASCOM.InvalidOperationException and the ASCOM.Common namespace.
namespace ASCOM
{
    /// <summary>
    /// Thrown when an operation is not valid in the current state.
    /// </summary>
    public class InvalidOperationException : System.Exception
    {
        public InvalidOperationException(string message)
            : base(message)
        {
        }
    }
}

namespace ASCOM.Common
{
}
