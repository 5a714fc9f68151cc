// Test helpers: one backend stand-in for the run, and a fresh engine and data folder per test.
using System;
using System.Collections.Generic;
using System.IO;
using Backend;
using StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public sealed class BackendFixture : IDisposable
    {
        public readonly Server Server;

        public BackendFixture()
        {
            Server = new Server();
            Server.Start();
            string local = "http://127.0.0.1:" + Server.Port;
            Environment.SetEnvironmentVariable("STANDIN_URL_MAP", $"https://api.backend.example={local},https://media.backend.example={local}/media,https://upload.backend.example={local}/upload");
            Environment.SetEnvironmentVariable("STANDIN_DATA_DIR", Path.Combine(Path.GetTempPath(), "welratra-tests-" + Environment.ProcessId));
        }

        public void Dispose()
        {
            Server.Stop();
        }
    }

    [CollectionDefinition("backend")]
    public class BackendCollection : ICollectionFixture<BackendFixture>
    {
    }

    [Collection("backend")]
    public abstract class HostTest : IDisposable
    {
        protected readonly Server Backend;
        readonly List<string> m_Settings = new List<string>();

        protected HostTest(BackendFixture fixture)
        {
            Backend = fixture.Server;
            Backend.Mode = "normal";
            Engine.Reset();
            UnityEngine.PlayerPrefs.DeleteAll();
        }

        // A setting (environment variable) for this test alone: cleared when the test ends.
        protected void Setting(string name, string value)
        {
            m_Settings.Add(name);
            Environment.SetEnvironmentVariable(name, value);
        }

        public void Dispose()
        {
            m_Settings.ForEach(name => Environment.SetEnvironmentVariable(name, null));
            Engine.Reset();
        }
    }
}
