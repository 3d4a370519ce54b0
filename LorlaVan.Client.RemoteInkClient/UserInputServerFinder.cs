using System;
using System.ServiceModel;
using System.Threading;
using System.Windows.Interop;

namespace LorlaVan.Client.RemoteInkClient
{
    /// <summary>
    /// Asks the user for the ink server in ServerInfoDialog, shown over the given window. Cancel
    /// gives no address and sets FindWasCanceled, so the caller can stop asking.
    /// </summary>
    internal class UserInputServerFinder : IServerFinder, ICancelable
    {
        private IntPtr parentWndHandle;

        public IServerFinder Fallback { get; set; }

        public bool FindWasCanceled { get; private set; }

        public UserInputServerFinder(IntPtr parentWndHandle)
        {
            this.parentWndHandle = parentWndHandle;
        }

        public EndpointAddress Find()
        {
            EndpointAddress result = null;
            FindWasCanceled = false;

            ThreadStart ask = delegate
            {
                ServerInfoDialog dialog = new ServerInfoDialog();
                new WindowInteropHelper(dialog).Owner = parentWndHandle;
                dialog.OkClicked += (serverName, serverPort) => result = ServerFinderUtil.GetEndpointAddress(serverName, serverPort);
                dialog.CancelClicked += () => FindWasCanceled = true;
                dialog.ShowDialog();
            };

            // A WPF window needs an STA thread; the finder chain may run on any thread.
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
            {
                ask();
            }
            else
            {
                Thread thread = new Thread(ask);
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                thread.Join();
            }

            return result;
        }
    }
}
