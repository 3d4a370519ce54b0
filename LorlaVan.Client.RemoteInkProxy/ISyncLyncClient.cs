/*
 * Contract for a disposable Lync client wrapper covering client state, sign-in and sign-out,
 * shutdown and conference joining, with events for added or removed conversations and forced
 * sign-out.
 */
using System;
using Microsoft.Lync.Model;

namespace LorlaVan.Client.RemoteInkProxy
{
    public interface ISyncLyncClient : IDisposable
    {
        #region Properties

        ClientState ClientState { get; }

        #endregion

        #region Public events

        event EventHandler<ConversationEventArgs> ConversationAdded;
        event EventHandler<ConversationEventArgs> ConversationRemoved;
        event EventHandler ForcedSignOut;

        #endregion

        #region Public methods

        void Initialize();
        void SignIn(string userUri);
        void SignOut();
        void Shutdown();
        /// <summary>
        /// The conversation is passed by ref, so an implementation can replace the caller's
        /// variable.
        /// </summary>
        void JoinConference(string conferenceUri, ref ISyncConversation syncConversation);
        void AddConversation(ref ISyncConversation syncConversation);

        #endregion
    }
}
