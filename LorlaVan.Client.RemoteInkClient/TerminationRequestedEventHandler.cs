/*
 * Internal callback signature; its argument is the LyncConversationMonitor raising the termination
 * request.
 */
namespace LorlaVan.Client.RemoteInkClient
{
    internal delegate void TerminationRequestedEventHandler(LyncConversationMonitor sender);
}
