/*
 * Disposable participant contract: try-initialize with conference, user, client type and finder
 * factory, or mark termination pending.
 */
using System;

using Smart.ConnectorForLync.Shared;

namespace LorlaVan.Client.RemoteInkClient
{
    public interface IConferenceParticipant : IDisposable
    {
        bool TryInitialize(string conferenceID, string userID, ClientType clientType, IServerFinderFactory serverFinderFactory);

        void SetTerminationPending();
    }
}
