/*
 * Keeps one conversation monitor for each conversation in the Lync client's ConversationManager.
 * TryInitialize checks the client's capabilities, subscribes to conversation added and removed
 * events, and registers the conversations that already exist. The event handlers then add or
 * remove monitors in LCMList under lcmListLock. Dispose unsubscribes and disposes every monitor.
 * File-not-found, type-initialization and LyncClientException failures are logged and not
 * rethrown, so TryInitialize reports them as false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;
using LorlaVan.Shared.Logging;
using LorlaVan.Shared.ClientMessaging;


namespace LorlaVan.Client.RemoteInkClient
{
    /// <summary>
    /// Helper for managing lync conversations 
    /// </summary>
    //This has monitors and reg unreg for all the conversations the user is involved in
    //Makes use of the ConversationManager from LyncModel
    internal class LyncConversationManager : IDisposable
    {
        private readonly object lcmListLock = new object();

        /// <summary>
        /// List of the active conversations
        /// </summary>
        private List<LyncConversationMonitor> LCMList;

        /// <summary>
        /// Initialize Lync Conversation monitors and event handlers
        /// </summary>
        public bool TryInitialize()
        {
            // It stays false unless every step below completes.
            bool success = false;
            Exception savedException = null;

            try
            {
                //Check for the critical error condition that the lyncModel exception will throw on initialization
                var capabilities = LyncClient.GetClient(false).Capabilities;
                // Returning here leaves LCMList null and no events subscribed.
                if (capabilities == LyncClientCapabilityTypes.Invalid ||
                    capabilities == LyncClientCapabilityTypes.None)
                {
                    Logger.Instance.Log("Lync invalid state, cannot initialize the conversation manager", MessageSeverity.Debug);                    
                    return false;
                }
                
                // The events are subscribed before the existing conversations are added, so a
                // conversation that starts in between is not missed; AddConversation keeps one
                // monitor per conversation.
                LCMList = new List<LyncConversationMonitor>();

                ConversationManager cm = LyncClient.GetClient(false).ConversationManager;
                cm.ConversationAdded += ConversationAdded;
                cm.ConversationRemoved += ConversationRemoved;
                foreach (Conversation conv in cm.Conversations)
                {
                    AddConversation(conv);
                }

                success = true;
            }
            catch (System.IO.FileNotFoundException fnfe)
            {
                // Only these three exception types are caught; any other propagates to the caller.
                savedException = fnfe;
            }
            catch (TypeInitializationException tie)
            {
                savedException = tie;
            }
            catch (LyncClientException lce)
            {
                savedException = lce;
            }

            if (savedException != null)
            {
                // One warning is logged whichever of the three exceptions occurred.
                Logger.Instance.Log("Exception while initializing Lync", savedException, MessageSeverity.Warning);
            }

            return success;
        }

        #region IDisposable
        ~LyncConversationManager()
        {
            // From the finalizer this does nothing, because all cleanup sits in the disposing
            // branch.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // Cleanup has already run, so the finalizer is skipped.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Exception savedException = null;
                try
                {
                    // The client is fetched again here; if that fails, the catches below log an
                    // error and the monitors are not disposed.
                    ConversationManager cm = LyncClient.GetClient(false).ConversationManager;
                    cm.ConversationAdded -= ConversationAdded;
                    cm.ConversationRemoved -= ConversationRemoved;

                    // LCMList is null if TryInitialize returned early. It is emptied under the lock,
                    // so a conversation added or removed meanwhile does not change it mid-loop.
                    lock (lcmListLock)
                    {
                        if (LCMList != null)
                        {
                            foreach (LyncConversationMonitor lcm in LCMList)
                            {
                                lcm.Dispose();
                            }
                            LCMList.Clear();
                        }
                    }
                }
                catch (System.IO.FileNotFoundException fnfe)
                {
                    savedException = fnfe;
                }
                catch (TypeInitializationException tie)
                {
                    savedException = tie;
                }
                catch (LyncClientException lce)
                {
                    savedException = lce;
                }

                if (savedException != null)
                {
                    Logger.Instance.Log("Exception while disconnecting from Lync", savedException, MessageSeverity.Error);
                }
            }
        }
        #endregion

        private void ConversationAdded(object source, ConversationManagerEventArgs data)
        {
            AddConversation(data.Conversation);
        }

        private void ConversationRemoved(object source, ConversationManagerEventArgs data)
        {
            RemoveConversation(data.Conversation);
        }

        private void AddConversation(Conversation conv)
        {
            // The monitor is created and initialized outside the lock, so the lock is held only
            // for the list check.
            LyncConversationMonitor lcm = new Lync2013ConversationMonitor(conv);
            if (lcm.TryInitialize())
            {
                lock (lcmListLock)
                {
                    // A conversation can reach this method twice, from the event and from the
                    // initial loop. Matching by Conversation keeps the first monitor and disposes
                    // the second.
                    if (LCMList.Exists(monitor => monitor.Conversation == conv))
                    {
                        lcm.Dispose();
                    }
                    else
                    {
                        LCMList.Add(lcm);
                    }
                }
            }
            else
            {
                // A monitor that fails to initialize is not added to the list.
                Logger.Instance.Log("Unable to initialize conversation", MessageSeverity.Debug);
            }
        }

        private void RemoveConversation(Conversation conv)
        {
            lock (lcmListLock)
            {
                // The predicate disposes each matching monitor as it is removed, so removed
                // monitors are never left undisposed.
                LCMList.RemoveAll(lcm =>
                                      {
                                          bool result = (lcm.Conversation == conv);
                                          if (result)
                                          {
                                              lcm.Dispose();
                                          }
                                          return result;
                                      });
            }
        }
    }
}
