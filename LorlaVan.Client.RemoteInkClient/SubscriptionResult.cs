namespace LorlaVan.Client.RemoteInkClient
{
    /// <summary>
    /// Declaration order makes Success 0, the enum's default value.
    /// </summary>
    public enum SubscriptionResult
    {
        Success,       // The request was successful.
        Fault,         // Subscribe failed. There was a application layer fault.
        CommunicationError, // Communication error
        Failure        // General failure.
    }
}
