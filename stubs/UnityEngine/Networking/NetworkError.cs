// Stands in for UNET's NetworkTransport API (UnityEngine.Networking): the error codes its calls
// hand back through their `out byte error`.
namespace UnityEngine.Networking
{
    public enum NetworkError
    {
        Ok,
        WrongHost,
        WrongConnection,
        WrongChannel,
        NoResources,
        Timeout,
        MessageToLong,
        WrongOperation
    }
}
