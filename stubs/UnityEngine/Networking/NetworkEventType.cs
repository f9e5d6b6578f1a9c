// Stands in for UNET's NetworkTransport API (UnityEngine.Networking): what
// NetworkTransport.ReceiveFromHost reports.
namespace UnityEngine.Networking
{
    public enum NetworkEventType
    {
        DataEvent,
        ConnectEvent,
        DisconnectEvent,
        Nothing,
        BroadcastEvent
    }
}
