namespace LorlaVan.Shared.Messaging
{
    /// <summary>
    /// Outcome of a send. The server reports its codes as an int (MessagingFault.ErrorCode), so
    /// the values are fixed and 0 means no fault. The SendMessage codes are set by the proxy link.
    /// </summary>
    public enum MessageFaultCode
    {
        None = 0,
        Permission = 1,
        WrongHost = 2,
        SendMessageSuccess = 3,
        SendMessageNotReady = 4,
        SendMessageMalformed = 5
    }
}
