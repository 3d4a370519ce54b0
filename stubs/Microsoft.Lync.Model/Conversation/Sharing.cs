// Stand-in for the chat client SDK (Microsoft.Lync.Model.Conversation.Sharing): desktop and window
// sharing in a conversation. The stand-in shares nothing: every member's modality stays Idle with
// no shared resources, so its events are never raised.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Lync.Model.Extensibility;
using Microsoft.Lync.Model.Conversation.Sharing;

namespace Microsoft.Lync.Model.Conversation
{
    public partial class Conversation
    {
        /// <summary>
        /// No property of a stand-in conversation changes after it is made, so it is never raised.
        /// </summary>
        public event EventHandler<ConversationPropertyChangedEventArgs> PropertyChanged;

        internal ConversationWindow Window { get; private set; }

        partial void OnCreated()
        {
            Window = new ConversationWindow();
            Modalities[ModalityTypes.ApplicationSharing] = new ApplicationSharingModality(SelfParticipant);
        }
    }

    public class ConversationPropertyChangedEventArgs : EventArgs
    {
        internal ConversationPropertyChangedEventArgs()
        {
        }
    }
}

namespace Microsoft.Lync.Model.Conversation.Sharing
{
    public enum ParticipationState
    {
        Idle,
        Enabled,
        Active,
        Listening,
        Disabled,
        Failed
    }

    public enum SharingResourceType
    {
        Desktop,
        Window
    }

    public class SharingResource
    {
        internal SharingResource()
        {
        }

        public SharingResourceType Type { get; private set; }
    }

    public class ApplicationSharingModality : Modality
    {
        private readonly ReadOnlyCollection<SharingResource> _resources = new List<SharingResource>().AsReadOnly();

        internal ApplicationSharingModality(Participant participant)
            : base(participant)
        {
        }

        public event EventHandler<ParticipationStateChangedEventArgs> ParticipationStateChanged;

        public event EventHandler<LocalSharedResourcesChangedEventArgs> LocalSharedResourcesChanged;

        public ParticipationState ParticipationState
        {
            get { return ParticipationState.Idle; }
        }

        public ReadOnlyCollection<SharingResource> LocalSharedResources
        {
            get { return _resources; }
        }
    }

    public class ParticipationStateChangedEventArgs : EventArgs
    {
        internal ParticipationStateChangedEventArgs()
        {
        }

        /// <summary>
        /// Never assigned in this stub, so it reads Idle; in the SDK it carries the state the
        /// modality has changed to.
        /// </summary>
        public ParticipationState NewState { get; private set; }
    }

    public class LocalSharedResourcesChangedEventArgs : EventArgs
    {
        internal LocalSharedResourcesChangedEventArgs()
        {
        }

        /// <summary>
        /// Never assigned in this stub, so it stays null; in the SDK it lists the resources now
        /// shared.
        /// </summary>
        public ReadOnlyCollection<SharingResource> ResourceList { get; private set; }
    }
}
