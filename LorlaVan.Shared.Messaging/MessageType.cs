namespace LorlaVan.Shared.Messaging
{
    /// <summary>
    /// Kind of a message sent to the server. The server receives the value as an int, so the
    /// values are fixed; 0 is left unused so an unset value names no kind.
    /// </summary>
    public enum MessageType
    {
        KeepAlive = 1,
        ConferenceState = 2,
        ConferenceStateRequest = 3,
        HostProperty = 4,
        InkConferenceProperty = 5,
        // A viewer's annotation parts and the host's acknowledgement of them.
        Annotation = 6
    }
}
