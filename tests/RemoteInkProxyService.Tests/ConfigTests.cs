/*
 * Tests the proxy's Config store against a per-user settings file in the temp folder. The
 * constructor prepares the test environment, switches Config to the temp path and deletes the
 * file. Dispose deletes the file again and switches back. One test shows that values the typed
 * getters cannot parse give the caller's default. The other shows that per-user values shadow the
 * app settings until they are set to null.
 */
using System;
using System.IO;
using LorlaVan.Client.RemoteInkProxy;
using LorlaVan.Shared.Logging;
using Xunit;

namespace LorlaVan.Client.RemoteInkProxy.Tests
{
    /// <summary>
    /// On the per-user file in the temp folder, deleted before and after each test.
    /// </summary>
    public class ConfigTests : IDisposable
    {
        private static readonly string TempFile = Path.Combine(Path.GetTempPath(), "LorlaVan", "RemoteInk", "RemoteInkClientSettings.xml");

        public ConfigTests()
        {
            TestEnvironment.Prepare();
            Config.UseTempConfigFilePath = true;
            File.Delete(TempFile);
        }

        public void Dispose()
        {
            File.Delete(TempFile);
            Config.UseTempConfigFilePath = false;
        }

        [Fact]
        public void UnparseableValuesGiveTheDefault()
        {
            Config.SetValue("Number", "12a");
            // 70000 is above ushort's maximum of 65535, so it cannot be parsed as a UInt16.
            Config.SetValue("Port", "70000");
            Config.SetValue("Flag", "1");
            Config.SetValue("LogLevel", "42");

            Assert.Equal(5, Config.GetInteger("Number", 5));
            Assert.Equal((ushort)8, Config.GetUInteger16("Port", 8));
            Assert.False(Config.GetBool("Flag", false));
            Assert.Equal(MessageSeverity.Warning, Config.GetMessageSeverity("LogLevel", MessageSeverity.Warning));
        }

        [Fact]
        public void PerUserValuesOverrideTheAppSettingsUntilRemoved()
        {
            Assert.True(Config.SetValue("LogLevel", MessageSeverity.Debug));
            Assert.True(Config.SetValue("EventSource", "Other source"));
            Assert.Equal(MessageSeverity.Debug, Config.LogLevel);

            // Setting null removes the per-user LogLevel, so the app-settings value shows again.
            // EventSource keeps its override.
            Assert.True(Config.SetValue("LogLevel", null));
            Assert.Equal(MessageSeverity.Informational, Config.LogLevel);
            Assert.Equal("Other source", Config.LogSource);
        }
    }
}
