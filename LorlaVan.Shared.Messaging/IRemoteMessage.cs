namespace LorlaVan.Shared.Messaging
{
    /// <summary>
    /// Marks a message that MessageSerializer can send between clients and the server.
    /// </summary>
    public interface IRemoteMessage
    {
    }
}
