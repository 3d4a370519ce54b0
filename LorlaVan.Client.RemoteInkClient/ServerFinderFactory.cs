/*
 * Builds the ordered chain of server finders that ServerCommunication walks, and supplies the
 * cache that records a successful address. Configuration flags decide which finders join, always
 * in this order: the cache, SRV lookup in the search domain, then a user prompt owned by the given
 * window. With every flag off, the chain is null. The parameterless constructor uses the machine's
 * DNS domain and no parent window.
 */
using System;
using System.Net.NetworkInformation;

namespace LorlaVan.Client.RemoteInkClient
{
    class ServerFinderFactory : IServerFinderFactory
    {
        private string searchDomain;
        private IntPtr parentWndHandle;

        public ServerFinderFactory(string searchDomain, IntPtr parentWndHandle)
        {
            this.searchDomain = searchDomain;
            this.parentWndHandle = parentWndHandle;
        }

        public ServerFinderFactory()
        {
            this.searchDomain = IPGlobalProperties.GetIPGlobalProperties().DomainName;
            this.parentWndHandle = IntPtr.Zero;
        }

        /// <summary>
        /// Appends by linking the tail's Fallback to the new finder and advancing tail; the first
        /// call sets both head and tail. A null finder on a non-empty chain only clears the tail's
        /// Fallback.
        /// </summary>
        protected void AddToFinderChain(ref IServerFinder head, ref IServerFinder tail, IServerFinder newFinder)
        {
            if (tail == null)
            {
                tail = newFinder;
            }
            else
            {
                tail.Fallback = newFinder;

                if (newFinder != null)
                {
                    tail = newFinder;
                }
            }

            if (head == null)
            {
                head = newFinder;
            }
        }

        /// <summary>
        /// A new cache finder is returned only when caching is enabled; otherwise null tells the
        /// caller to skip caching.
        /// </summary>
        public virtual IServerFinderCache GetCache()
		{
			IServerFinderCache cache = null;

            if (Config.CacheServiceInfo)
            {
                cache = new CacheServerFinder();
            }

			return cache;
		}

        public virtual IServerFinder GetFinderChain()
        {
            IServerFinder head = null;
            IServerFinder tail = null;

            // form linked list here.

            if (Config.CacheServiceInfo)
            {
                AddToFinderChain(ref head, ref tail, new CacheServerFinder());
            }

            if (Config.AutoDiscoverServiceEnabled)
            {
                AddToFinderChain(ref head, ref tail, new SrvServerFinder(this.searchDomain, null));
            }

            if (Config.PromptUserForService)
            {
                AddToFinderChain(ref head, ref tail, new UserInputServerFinder(this.parentWndHandle));
            }

            return head;
        }
    }
}
