// The host's stand-in for the editor's two scene files: builds each scene in code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Framework.UI;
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
                GameObject canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
                BuildWindow(canvas);
                Wiring.Wire(services);
                Wiring.Wire(canvas);
            }
            return true;
        }

        static readonly string[] MainServices =
        {
            "Framework.Global.UniversalMonoBehaviour", "Norvanor.UniversalControl.UniversalControl", "LoginManager", "SessionManager", "UserManager", "Welratra.Notification.FCMManager",
            "FacebookManager", "AmplitudeManager", "Welratra.Analytics.WelratraLoggers", "DeepLinkManager",
            "Welratra.Models", "Framework.UI.ScreenShape", "VideoPlayerUtils", "FlagUtility", "ClearOnServerSwitch",
        };

        // The window, its navigation controller with the root controller first, and beside them every view controller
        // the build holds.
        static void BuildWindow(GameObject canvas)
        {
            GameObject window = Wiring.Child(canvas, "Window", typeof(RectTransform), typeof(UIWindow));
            UINavigationController navigation = (UINavigationController)Controller(window, typeof(UINavigationController), typeof(UIView));
            UINavigationController settings = (UINavigationController)Controller(window, typeof(UINavigationController), typeof(UIView));
            settings.name = "SettingsNavigationController";
            Wiring.Shared.Remove(navigation);
            Wiring.Shared.Remove(settings);

            List<Type> types = typeof(UIViewController).Assembly.GetTypes()
                .Where(t => typeof(UIViewController).IsAssignableFrom(t) && !t.IsAbstract && t.Namespace != "Framework.UI")
                .ToList();
            foreach (Type type in types.Where(t => !types.Any(other => other != t && t.IsAssignableFrom(other))))
            {
                UIViewController vc = Controller(window, type, ViewOf(type));
                if (type.Name == "UIWelratraRootViewController")
                {
                    Wiring.Set(navigation, "m_RootViewController", vc);
                }
                else if (type.Name == "UIWelratraSettingViewController")
                {
                    Wiring.Set(settings, "m_RootViewController", vc);
                }
            }
            foreach (UIViewController vc in Wiring.Shared.OfType<UIViewController>())
            {
                foreach (FieldInfo field in Wiring.SerializedFields(vc.GetType()).Where(f => f.FieldType == typeof(UINavigationController)))
                {
                    field.SetValue(vc, settings);
                }
            }
        }

        static UIViewController Controller(GameObject parent, Type type, Type viewType)
        {
            GameObject go = Wiring.Child(parent, type.Name, typeof(RectTransform), type);
            UIViewController vc = (UIViewController)go.GetComponent(type);
            vc.RootView = (UIView)Wiring.Child(go, viewType.Name, typeof(RectTransform), viewType).GetComponent(viewType);
            Wiring.Shared.Add(vc);
            ActionButtons(vc, vc.RootView.gameObject);
            ActionButtons(vc.RootView, vc.RootView.gameObject);
            return vc;
        }

        // A controller's view: the view named after it where there is one.
        static Type ViewOf(Type controller)
        {
            string name = ViewNames.TryGetValue(controller.Name, out string view) ? view : controller.FullName.Replace("ViewController", "View").Replace("Controller", "View");
            return typeof(UIView).Assembly.GetTypes().FirstOrDefault(t => t.Name == name || t.FullName == name) ?? typeof(UIView);
        }

        static readonly Dictionary<string, string> ViewNames = new Dictionary<string, string>
        {
            { "UIWelratraLoginViewController", "UIWelratraLoginFormView" },
            { "UIWelratraSignupEmailViewController", "UIWelratraSignupWithEmailView" },
            { "UIWelratraSignupPhoneViewController", "UIWelratraSignupWithPhoneView" },
            { "UIWelratraPhoneSMSCodeViewController", "UIWelratraPhoneNumberConfimationView" },
            { "UIWelratraCreateUsernameViewController", "UIWelratraCreateUsernameFormView" },
            { "UIWelratraCountryCodeController", "UICountryCodeView" },
            { "UIWelratraSettingViewController", "UIWelratraSettingsView" },
            { "UIWelratraEditEmailViewController", "UIWelratraSignupWithEmailView" },
            { "UIWelratraEditPhoneNumberViewController", "UIWelratraSignupWithPhoneView" },
            { "UIWelratraEditPhoneConfirmationViewController", "UIWelratraPhoneNumberConfimationView" },
            { "UIWelratraProfilePhotoViewController", "UIWelratraProfileOptionsView" },
            { "UIWelratraModalChannelSelectViewController", "UIWelratraChannelSelectionView" },
        };

        // A button for each action id that the handler switches on, named after the id.
        static void ActionButtons(Component handler, GameObject parent)
        {
            if (!(handler is IActionWithIDEventHandler))
            {
                return;
            }
            MethodInfo method = handler.GetType().GetMethod("OnActionWithID");
            byte[] il = method.GetMethodBody()?.GetILAsByteArray() ?? new byte[0];
            for (int i = 0; i + 4 < il.Length; i++)
            {
                // ldstr of a user string
                if (il[i] != 0x72 || il[i + 4] != 0x70)
                {
                    continue;
                }
                string id = method.Module.ResolveString(BitConverter.ToInt32(il, i + 1));
                if (Regex.IsMatch(id, "^[A-Z][A-Z0-9_]+$") && parent.transform.Find(id) == null)
                {
                    Wiring.Child(parent, id, typeof(RectTransform), typeof(UIAction)).GetComponent<UIAction>().Id = id;
                }
            }
        }
    }
}
