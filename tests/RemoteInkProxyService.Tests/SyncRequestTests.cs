using System;
using System.Threading;
using LorlaVan.Client.RemoteInkProxy;
using Xunit;

namespace LorlaVan.Client.RemoteInkProxy.Tests
{
    public class SyncRequestTests
    {
        [Fact]
        public void TimesOutWhenTheCallbackNeverComes()
        {
            var request = new SyncAsyncRequest((callback, state) => null, ar => { }, TimeSpan.FromMilliseconds(100));

            Assert.Throws<TimeoutException>(() => request.Run());
        }

        [Fact]
        public void RethrowsWhatTheEndCallThrewOnTheCallbackThread()
        {
            var request = new SyncAsyncRequest((callback, state) =>
                {
                    ThreadPool.QueueUserWorkItem(s => callback(null));
                    return null;
                },
                ar => { throw new InvalidOperationException("end failed"); },
                TimeSpan.FromSeconds(10));

            Assert.Equal("end failed", Assert.Throws<InvalidOperationException>(() => request.Run()).Message);
        }
    }
}
