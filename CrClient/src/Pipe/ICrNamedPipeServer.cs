using CrClient.Abstract;

namespace CrClient.Pipe
{
    /// <summary>
    /// The shown implementation rejects a null manager in Start and ignores a Stop that comes
    /// before any Start.
    /// </summary>
    internal interface ICrNamedPipeServer
    {
        void Start(ICrManager crManager);
        void Stop();
    }
}
