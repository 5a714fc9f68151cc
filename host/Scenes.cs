// The host's stand-in for the editor's two scene files: builds each scene in code.
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Welratra.FontData;
using Welratra.Helper;
using Welratra.UI.Preloader;

namespace Host
{
    public static class Scenes
    {
        public const string MAIN = "Main";

        public static SystemConfig LoadConfig()
        {
            SystemConfig config = ScriptableObject.CreateInstance<SystemConfig>();
            JsonConvert.PopulateObject(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Config", "Config.json")), config);
            BuildConfig build = config.buildConfig;
            config.fontContainer = FontLoader.LoadFont(build.fontLight, build.fontRegular, build.fontBold);
            return config;
        }

        static GameObject Root(string name, params Type[] components)
        {
            GameObject root = new GameObject(name, components);
            foreach (Component component in root.GetComponents<Component>())
            {
                Wiring.Shared.Add(component);
            }
            return root;
        }

        public static void BuildPreloader()
        {
            // The AOT build of Json.NET that the app ships on devices has no binary serialization, so it doesn't
            // honour ISerializable (Clip, Tunable…) as the desktop build does.
            JsonConvert.DefaultSettings = () => new JsonSerializerSettings { ContractResolver = new DefaultContractResolver { IgnoreSerializableInterface = true } };
            Wiring.Shared.Clear();
            using (Engine.BuildScene())
            {
                GameObject systems = Root("SystemConfigHolder", typeof(SystemConfigHolder));
                Wiring.Set(systems.GetComponent<SystemConfigHolder>(), "m_Config", LoadConfig());
                Root("NetworkConnection", typeof(NetworkConnection), typeof(DontDestroy));

                GameObject canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
                GameObject preloader = Wiring.Child(canvas, "Preloader", typeof(RectTransform), typeof(UIWelratraPreloaderViewController), typeof(UIWelratraPreloaderView));
                Wiring.Set(preloader.GetComponent<UIWelratraPreloaderViewController>(), "mainScene", MAIN);
                Wiring.Set(preloader.GetComponent<UIWelratraPreloaderViewController>(), "initialDelay", 0.5f);
                Wiring.Set(preloader.GetComponent<UIWelratraPreloaderViewController>(), "minimumWaitTime", 1);
                Wiring.Set(preloader.GetComponent<UIWelratraPreloaderView>(), "rotationDuration", 2);
                Wiring.Set(preloader.GetComponent<UIWelratraPreloaderView>(), "spinnerTransform", Wiring.Child(preloader, "spinner", typeof(RectTransform), typeof(Image)).transform);
                RawImage logo = Wiring.Child(preloader, "logoImage", typeof(RectTransform), typeof(RawImage)).GetComponent<RawImage>();
                Wiring.Set(preloader.GetComponent<UIWelratraPreloaderViewController>(), "logoImage", logo);
                Wiring.Set(preloader.GetComponent<UIWelratraPreloaderView>(), "logoImage", logo);
                Wiring.Wire(canvas);
                ((Text)Wiring.Get(preloader.GetComponent<UIWelratraPreloaderView>(), "infoText")).text = "No connection. Retrying…";
                ((Text)Wiring.Get(preloader.GetComponent<UIWelratraPreloaderView>(), "infoText")).enabled = false;
            }
        }

        // The main scene: what the build holds of it, in the order the services must wake.
        public static bool Build(string name)
        {
            if (name != MAIN)
            {
                return false;
            }
            Wiring.Shared.Clear();
            using (Engine.BuildScene())
            {
                GameObject services = new GameObject("Services");
                foreach (string typeName in MainServices)
                {
                    Type type = Wiring.Find(typeName);
                    if (type != null)
                    {
                        Wiring.Shared.Add(Wiring.Child(services, type.Name, type).GetComponent(type));
                    }
                }
                Wiring.Wire(services);
            }
            return true;
        }

        static readonly string[] MainServices =
        {
            "Framework.Global.UniversalMonoBehaviour", "Norvanor.UniversalControl.UniversalControl", "LoginManager", "SessionManager", "UserManager", "Welratra.Notification.FCMManager",
            "FacebookManager", "AmplitudeManager", "Welratra.Analytics.WelratraLoggers", "DeepLinkManager",
            "Welratra.Models", "Framework.UI.ScreenShape", "VideoPlayerUtils", "FlagUtility", "ClearOnServerSwitch",
        };
    }
}
