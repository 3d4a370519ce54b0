/*
 * Shows message boxes asynchronously on a WPF dispatcher, so the caller returns before the box
 * appears. With an owner, the box is posted to the owner's dispatcher and parented to that window.
 * Without an owner it goes to the current application's dispatcher. If there is no application,
 * the text is only logged as a warning.
 */
using System.Windows;
using LorlaVan.Shared.Logging;

namespace LorlaVan.Client.RemoteInkClient
{
    public static class UIHelper
    {        
        public static void IssueMessageBox(Window owner, string messageBoxText, string caption)
        {
            if (owner != null)
            {
                owner.Dispatcher.BeginInvoke(
                    new System.Action(
                        delegate
                        {
                            MessageBox.Show(owner, messageBoxText, caption);              
                        }));                
            }
            else
            {
                if(Application.Current != null)
                {
                    Application.Current.Dispatcher.BeginInvoke(
                        new System.Action(
                            delegate
                            {
                                MessageBox.Show(messageBoxText, caption); 
                            }));                 
                }
                else
                {
                    Logger.Instance.Log("No current application, failed trying to display the message :\"" + messageBoxText + "\"", MessageSeverity.Warning);
                }
            }
        }

        /// <summary>
        /// Unowned variant, the same as passing a null owner.
        /// </summary>
        public static void IssueMessageBox(string messageBoxText, string caption)
        {
            IssueMessageBox(null, messageBoxText, caption);
        }
    }
}
