// Stand-in for the chat client SDK (Microsoft.Lync.Model.Conversation): base of the modalities.
namespace Microsoft.Lync.Model.Conversation
{
    public abstract partial class Modality
    {
        internal Modality(Participant participant)
        {
            Participant = participant;
        }

        /// <summary>
        /// The participant the modality belongs to.
        /// </summary>
        public Participant Participant { get; private set; }
    }
}
