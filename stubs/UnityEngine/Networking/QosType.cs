// Stands in for UNET's NetworkTransport API (UnityEngine.Networking): the channel kinds. The
// replacement treats every channel as reliable, in order and fragmented.
namespace UnityEngine.Networking
{
    public enum QosType
    {
        ReliableFragmented
    }
}
