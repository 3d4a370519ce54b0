// Stand-in for the chat client SDK (Microsoft.Lync.Model.Conversation.Sharing): desktop and window
// sharing in a conversation. Share on one member's modality makes it Listening with that resource
// and every other member's Active (viewing); StopSharing makes it Idle and the others Disabled. A
// member that joins during a share starts Active. Events come on each client's event queue.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Lync.Model.Extensibility;
using Microsoft.Lync.Model.StandIn;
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

        internal ApplicationSharingModality Sharing
        {
            get { return (ApplicationSharingModality)Modalities[ModalityTypes.ApplicationSharing]; }
        }

        partial void OnCreated()
        {
            Window = new ConversationWindow();
            var sharing = new ApplicationSharingModality(SelfParticipant);
            Modalities[ModalityTypes.ApplicationSharing] = sharing;
            foreach (ISessionMember member in Session.Members)
            {
                var other = member as Conversation;
                if (other != null && other.Sharing.ParticipationState == ParticipationState.Listening)
                {
                    sharing.SetState(ParticipationState.Active);
                }
            }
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
        internal SharingResource(SharingResourceType type)
        {
            Type = type;
        }

        public SharingResourceType Type { get; private set; }
    }

    public class ApplicationSharingModality : Modality
    {
        private ParticipationState _state = ParticipationState.Idle;
        private ReadOnlyCollection<SharingResource> _resources = new List<SharingResource>().AsReadOnly();

        internal ApplicationSharingModality(Participant participant)
            : base(participant)
        {
        }

        public event EventHandler<ParticipationStateChangedEventArgs> ParticipationStateChanged;

        public event EventHandler<LocalSharedResourcesChangedEventArgs> LocalSharedResourcesChanged;

        private Conversation Conversation { get { return Participant.Conversation; } }

        private object Sync { get { return Conversation.Client.Server.Sync; } }

        public ParticipationState ParticipationState
        {
            get
            {
                lock (Sync)
                {
                    return _state;
                }
            }
        }

        public ReadOnlyCollection<SharingResource> LocalSharedResources
        {
            get
            {
                lock (Sync)
                {
                    return _resources;
                }
            }
        }

        /// <summary>
        /// Shares one resource (a Share while sharing replaces it) with the conversation.
        /// </summary>
        public void Share(SharingResourceType type)
        {
            lock (Sync)
            {
                if (Conversation.State == ConversationState.Terminated)
                {
                    throw new LyncClientException("The conversation has ended.");
                }
                SetResources(new List<SharingResource> { new SharingResource(type) });
                SetState(ParticipationState.Listening);
                SetOthers(ParticipationState.Active);
            }
        }

        public void StopSharing()
        {
            lock (Sync)
            {
                if (_state != ParticipationState.Listening)
                {
                    return;
                }
                SetResources(new List<SharingResource>());
                SetState(ParticipationState.Idle);
                SetOthers(ParticipationState.Disabled);
            }
        }

        /// <summary>
        /// Called under the server lock.
        /// </summary>
        internal void SetState(ParticipationState newState)
        {
            if (_state == newState)
            {
                return;
            }
            _state = newState;
            Conversation.Client.Queue.Post(() =>
            {
                var handler = ParticipationStateChanged;
                if (handler != null)
                {
                    handler(this, new ParticipationStateChangedEventArgs(newState));
                }
            });
        }

        private void SetResources(List<SharingResource> resources)
        {
            var list = resources.AsReadOnly();
            _resources = list;
            Conversation.Client.Queue.Post(() =>
            {
                var handler = LocalSharedResourcesChanged;
                if (handler != null)
                {
                    handler(this, new LocalSharedResourcesChangedEventArgs(list));
                }
            });
        }

        private void SetOthers(ParticipationState newState)
        {
            foreach (ISessionMember member in Conversation.Session.Members)
            {
                var other = member as Conversation;
                if (other != null && other != Conversation)
                {
                    other.Sharing.SetState(newState);
                }
            }
        }
    }

    public class ParticipationStateChangedEventArgs : EventArgs
    {
        internal ParticipationStateChangedEventArgs(ParticipationState newState)
        {
            NewState = newState;
        }

        public ParticipationState NewState { get; private set; }
    }

    public class LocalSharedResourcesChangedEventArgs : EventArgs
    {
        internal LocalSharedResourcesChangedEventArgs(ReadOnlyCollection<SharingResource> resourceList)
        {
            ResourceList = resourceList;
        }

        public ReadOnlyCollection<SharingResource> ResourceList { get; private set; }
    }
}
