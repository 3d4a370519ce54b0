// Stand-in for the chat client SDK (Microsoft.Lync.Model.Conversation): a participant of a
// conversation, with its own IM modality.
using System.Collections.Generic;
using Microsoft.Lync.Model.StandIn;

namespace Microsoft.Lync.Model.Conversation
{
    public class Participant
    {
        internal Participant(Conversation conversation, Contact contact, bool isSelf, ISessionMember member)
        {
            Conversation = conversation;
            Contact = contact;
            IsSelf = isSelf;
            Member = member;
            Modalities = new Dictionary<ModalityTypes, Modality>();
            Modalities[ModalityTypes.InstantMessage] = new InstantMessageModality(this);
        }

        internal Conversation Conversation { get; private set; }

        /// <summary>
        /// The session member this participant stands for; null for the user.
        /// </summary>
        internal ISessionMember Member { get; private set; }

        public bool IsSelf { get; private set; }

        public Contact Contact { get; private set; }

        public IDictionary<ModalityTypes, Modality> Modalities { get; private set; }
    }
}
