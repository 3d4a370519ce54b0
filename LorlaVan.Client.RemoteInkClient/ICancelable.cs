/*
 * Exposes a read-only flag telling whether a find was canceled.
 */
namespace LorlaVan.Client.RemoteInkClient
{
    interface ICancelable
    {
        bool FindWasCanceled
        {
            get; 
        }
    }
}
