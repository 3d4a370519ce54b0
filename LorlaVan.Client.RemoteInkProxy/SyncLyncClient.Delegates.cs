using System;

namespace LorlaVan.Client.RemoteInkProxy
{
    //==============================================================================================
    internal delegate IAsyncResult AsyncAction(AsyncCallback callback, object state);

    //==============================================================================================
    internal delegate IAsyncResult SignInAction(string userUri, string domainAndUsername, string password, AsyncCallback callback, object state);
}
