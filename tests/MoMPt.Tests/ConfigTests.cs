/*
 * Checks that Config, read with the run folder as the current directory, gives 5678, the port in
 * the fixture's URL.
 */
using System;
using Xunit;

namespace Mompt.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void ConfigReadsThePortOfTheRemotingChannelFromTheSettings()
        {
            Environment.CurrentDirectory = HostFixture.RunFolder;
            Assert.Equal(5678, Config.GetInstance().Port);
        }
    }
}
