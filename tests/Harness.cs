// Test helpers: one backend stand-in for the run, and a fresh engine and data folder per test.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Backend;
using Host;
using StandIn;
using Welratra.Analytics;
using Welratra.UI;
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
            Environment.SetEnvironmentVariable("STANDIN_URL_MAP", $"https://api.backend.example={local},https://media.backend.example={local}/media,https://upload.backend.example={local}/upload,https://assets.example={local}/media");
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
            NewProcess();
        }

        // As in a new process, the plain models (SimpleSingleton), the internal logging service and the images' shared
        // texture cache start afresh: no handlers of an earlier scene's controllers, no events queued by an earlier run.
        protected static void NewProcess()
        {
            foreach (Type type in typeof(LoginManager).Assembly.GetTypes().Where(t => t.BaseType is { IsGenericType: true } b && b.GetGenericTypeDefinition() == typeof(SimpleSingleton<>)))
            {
                object model = type.BaseType.GetProperty("Instance").GetValue(null);
                object fresh = Activator.CreateInstance(type);
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    field.SetValue(model, field.GetValue(fresh));
                }
            }
            typeof(WelratraInternalLoggingService).GetField("m_Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            typeof(Norvanor.UI.UIURLImage).GetField("m_runtime_texture_cache", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new Dictionary<string, UnityEngine.Texture2D>());
        }

        // A test of the stream: its videos last that long, and no session is left from an earlier test.
        protected HostTest(BackendFixture fixture, string videoSeconds) : this(fixture)
        {
            Setting("STANDIN_VIDEO_SECONDS", videoSeconds);
            File.Delete(Path.Combine(UnityEngine.Application.persistentDataPath, "Session.json"));
        }

        protected static UIStreamItemView Item => UnityEngine.Object.FindObjectOfType<UIStreamView>()?.CurrentItem?.View;
        protected static string Playing => Item != null && Item.Player.IsPlaying ? Item.Clip.id : null;

        // The app starts as a new process would and plays a clip.
        protected static void Launch()
        {
            NewProcess();
            Engine.SceneBuilder = Scenes.Build;
            Scenes.BuildPreloader();
            Assert.True(Engine.RunUntil(() => Playing != null, 15f), "no clip plays");
            Engine.RunFor(0.5f);
        }

        // What the product logs to the console's error output while it acts.
        protected static string Log(Action act)
        {
            StringWriter log = new StringWriter();
            TextWriter error = Console.Error;
            Console.SetError(log);
            try
            {
                act();
            }
            finally
            {
                Console.SetError(error);
            }
            return log.ToString();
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
