using System;
using System.ServiceModel;
using LorlaVan.Client.RemoteInkProxy;
using Microsoft.Lync.Model.StandIn;
using Smart.ConnectorForLync.Shared;
using Smart.ConnectorForLync.Shared.Model;
using Xunit;

namespace LorlaVan.Client.RemoteInkProxy.Tests
{
    public class SubscribeResponseTests
    {
        private class Proxy : LyncRemoteInkProxy
        {
            public Proxy()
                : base(new SyncLyncClient(ChatServer.Current.CreateClient()), new CurrentOperationContext(), new object())
            {
            }

            public InkbotResponse Process(RequesterType requesterType, string response)
            {
                return ProcessSubscribeResponse(requesterType, response);
            }
        }

        public SubscribeResponseTests()
        {
            TestEnvironment.Prepare();
        }

        /// <summary>
        /// Host accepts 5001, 5003 and 5004 with a URI, and 5002 gives LicenseNotAvailableFault.
        /// Viewer accepts 6001, and 6002 gives InkConferenceNotFoundFault. A blank URI, a code
        /// accepted only for the other requester, or an unlisted code such as 7001 or 4000 gives
        /// SubscribeFault.
        /// </summary>
        [Theory]
        [InlineData(RequesterType.Host, 5001, "sip:ink@localhost", null)]
        [InlineData(RequesterType.Host, 5003, "sip:ink@localhost", null)]
        [InlineData(RequesterType.Host, 5004, "sip:ink@localhost", null)]
        [InlineData(RequesterType.Host, 5001, " ", typeof(SubscribeFault))]
        [InlineData(RequesterType.Viewer, 5001, "sip:ink@localhost", typeof(SubscribeFault))]
        [InlineData(RequesterType.Host, 5002, null, typeof(LicenseNotAvailableFault))]
        [InlineData(RequesterType.Viewer, 5002, null, typeof(SubscribeFault))]
        [InlineData(RequesterType.Viewer, 6001, "sip:ink@localhost", null)]
        [InlineData(RequesterType.Viewer, 6001, "", typeof(SubscribeFault))]
        [InlineData(RequesterType.Host, 6001, "sip:ink@localhost", typeof(SubscribeFault))]
        [InlineData(RequesterType.Viewer, 6002, null, typeof(InkConferenceNotFoundFault))]
        [InlineData(RequesterType.Host, 6002, null, typeof(SubscribeFault))]
        [InlineData(RequesterType.Host, 7001, "sip:ink@localhost", typeof(SubscribeFault))]
        [InlineData(RequesterType.Viewer, 4000, "sip:ink@localhost", typeof(SubscribeFault))]
        public void ResponseCodesGiveTheConferenceOrTheirFault(RequesterType requesterType, int code, string conferenceUri, Type fault)
        {
            string response = new InkbotResponse(conferenceUri, code).Serialize();

            // Record.Exception catches both a thrown fault and a failed Assert.Equal, so an
            // accepted code that returns the wrong URI fails at Assert.Null.
            Exception thrown = Record.Exception(() => Assert.Equal(conferenceUri, new Proxy().Process(requesterType, response).InkConferenceURI));

            if (fault == null)
            {
                Assert.Null(thrown);
            }
            else
            {
                // MakeGenericType builds FaultException of the given detail type, and IsType
                // requires that exact type, not a subclass.
                Assert.IsType(typeof(FaultException<>).MakeGenericType(fault), thrown);
            }
        }

        [Fact]
        public void UnreadableResponseGivesSubscribeFault()
        {
            Assert.Throws<FaultException<SubscribeFault>>(() => new Proxy().Process(RequesterType.Host, "toast"));
        }
    }
}
