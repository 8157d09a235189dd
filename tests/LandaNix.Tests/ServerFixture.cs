using System;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LandaNix.Tests
{
    /// <summary>
    /// The server stand-in on the port that the shipped LandaNix.exe.config names, shared by the
    /// tests that go through ConfigManager.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        public ServerFixture()
        {
            Server = new ToolApiServer(18080);
            Server.Start();
        }

        public ToolApiServer Server { get; private set; }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    [CollectionDefinition("Server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
