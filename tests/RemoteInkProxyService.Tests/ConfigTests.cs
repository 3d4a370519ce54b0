using System;
using LorlaVan.Client.RemoteInkProxy;
using LorlaVan.Shared.Logging;
using Xunit;

namespace LorlaVan.Client.RemoteInkProxy.Tests
{
    /// <summary>
    /// On the per-user file in the temp folder, emptied before and after each test.
    /// </summary>
    public class ConfigTests : IDisposable
    {
        public ConfigTests()
        {
            TestEnvironment.Prepare();
            Config.UseTempConfigFilePath = true;
            Config.Reset();
        }

        public void Dispose()
        {
            Config.Reset();
            Config.UseTempConfigFilePath = false;
        }

        [Fact]
        public void UnparseableValuesGiveTheDefault()
        {
            Config.SetValue("Number", "12a");
            Config.SetValue("Port", "70000");
            Config.SetValue("Flag", "1");
            Config.SetValue("LogLevel", "42");

            Assert.Equal(5, Config.GetInteger("Number", 5));
            Assert.Equal((ushort)8, Config.GetUInteger16("Port", 8));
            Assert.False(Config.GetBool("Flag", false));
            Assert.Equal(MessageSeverity.Warning, Config.GetMessageSeverity("LogLevel", MessageSeverity.Warning));
            Assert.Equal(MessageSeverity.Informational, Config.LogLevel);
        }

        [Fact]
        public void PerUserValuesOverrideTheAppSettingsUntilRemovedOrReset()
        {
            Assert.True(Config.SetValue("LogLevel", MessageSeverity.Debug));
            Assert.True(Config.SetValue("EventSource", "Other source"));
            Assert.Equal(MessageSeverity.Debug, Config.LogLevel);

            Assert.True(Config.SetValue("LogLevel", null));
            Assert.Equal(MessageSeverity.Informational, Config.LogLevel);
            Assert.Equal("Other source", Config.LogSource);

            Config.Reset();
            Assert.Equal("Remote Ink Proxy Service", Config.LogSource);
        }
    }
}
