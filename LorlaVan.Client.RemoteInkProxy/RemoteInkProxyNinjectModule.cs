using Microsoft.Lync.Model;
using Ninject;
using Ninject.Extensions.Wcf;
using Ninject.Modules;
using Ninject.Syntax;
using System;
using System.ServiceModel;
using System.Threading;

namespace LorlaVan.Client.RemoteInkProxy
{
    public class RemoteInkProxyNinjectModule : NinjectModule
    {
        public override void Load()
        {
            Bind<IResolutionRoot>().ToConstant(Kernel);

            Bind<ServiceHost>().To<NinjectServiceHost>();
            // A single Lync client and wrapper are shared by every session the host creates.
            Bind<ISyncLyncClient>().To<SyncLyncClient>().InSingletonScope();
            Bind<LyncClient>().ToProvider(new LyncClientProvider()).InSingletonScope();
            Bind<IOperationContext>().To<CurrentOperationContext>().InSingletonScope();
            Bind<ManualResetEvent>().ToConstant(RemoteInkProxyHelpers.DisposalEvent).InSingletonScope();
            Bind<ConversationMonitor>().ToSelf().InSingletonScope();
            // One object for every session, since each proxy stores it in the static lock that
            // keeps concurrent sessions from signing the shared client in twice.
            Bind<Object>().ToMethod(context => new Object()).InSingletonScope().Named("oplock");
        }
    }
}
