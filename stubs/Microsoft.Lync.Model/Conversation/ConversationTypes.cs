// Stand-in for the chat client SDK (Microsoft.Lync.Model.Conversation): the enumerations.
namespace Microsoft.Lync.Model.Conversation
{
    public enum ConversationState
    {
        Invalid,
        Inactive,
        Active,
        Terminated
    }

    public enum ConversationProperty
    {
        Id,
        Subject,
        ConferencingUri,
        ConversationKeyId,
        ConversationID
    }

    /// <summary>
    /// Lists fewer modality types than the SDK, which also has AudioVideo.
    /// </summary>
    public enum ModalityTypes
    {
        InstantMessage,
        ApplicationSharing
    }

    public enum ModalityAction
    {
        SendInstantMessage
    }

    public enum InstantMessageContentType
    {
        PlainText
    }
}
