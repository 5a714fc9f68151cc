// The host's stand-in for the editor's two scene files: builds each scene in code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Framework.Animate;
using Framework.Interaction;
using Framework.UI;
using Framework.Video;
using Norvanor.Player;
using Norvanor.UI;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using StandIn;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Welratra.FontData;
using Welratra.Helper;
using Welratra.UI;
using Welratra.UI.ChannelSelection;
using Welratra.UI.Preloader;
using Welratra.UI.Profile;
using Welratra.UI.Settings;

namespace Host
{
    /// <summary>
    /// Builds the preloader scene at start and the main scene when the engine asks for it. While a
    /// scene is built, Wiring.Shared collects the components that the Wiring calls work with; it is
    /// cleared at the start of each scene.
    /// </summary>
    public static class Scenes
    {
        /// <summary>
        /// The main scene's name: Build accepts only this name, and the preloader is given it as
        /// its mainScene.
        /// </summary>
        public const string MAIN = "Main";

        public static SystemConfig LoadConfig()
        {
            SystemConfig config = ScriptableObject.CreateInstance<SystemConfig>();
            // The config file is read from the Config folder beside the host's executable, and its
            // JSON populates a fresh SystemConfig instance. A missing file throws here, before any
            // scene exists.
            JsonConvert.PopulateObject(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Config", "Config.json")), config);
            BuildConfig build = config.buildConfig;
            // The three font names come from the config's build section, so fonts load only after
            // the JSON has been applied.
            config.fontContainer = FontLoader.LoadFont(build.fontLight, build.fontRegular, build.fontBold);
            return config;
        }

        /// <summary>
        /// Makes a root object and registers every component on it in Wiring.Shared, its Transform
        /// included.
        /// </summary>
        static GameObject Root(string name, params Type[] components)
        {
            // Components are given as types and added when the object is made, so they are present
            // before registration.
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
            // Clearing Wiring.Shared first keeps components from an earlier build out of this one.
            Wiring.Shared.Clear();
            // Everything made inside the using block belongs to the scene that Engine.BuildScene
            // opens; the scope closes when the block ends.
            using (Engine.BuildScene())
            {
                GameObject systems = Root("SystemConfigHolder", typeof(SystemConfigHolder));
                Wiring.Set(systems.GetComponent<SystemConfigHolder>(), "m_Config", LoadConfig());
                // The network connection also carries DontDestroy, and its hello interval is set
                // to 10.
                Wiring.Set(Root("NetworkConnection", typeof(NetworkConnection), typeof(DontDestroy)).GetComponent<NetworkConnection>(), "m_HelloRequestTimeIntervalSec", 10);

                // The canvas is made with new GameObject rather than Root, so it is not registered
                // in Wiring.Shared.
                GameObject canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
                GameObject preloader = Wiring.Child(canvas, "Preloader", typeof(RectTransform), typeof(UIWelratraPreloaderViewController), typeof(UIWelratraPreloaderView));
                Wiring.Set(preloader.GetComponent<UIWelratraPreloaderViewController>(), "mainScene", MAIN);
                Wiring.Set(preloader.GetComponent<UIWelratraPreloaderViewController>(), "initialDelay", 0.5f);
                Wiring.Set(preloader.GetComponent<UIWelratraPreloaderViewController>(), "minimumWaitTime", 1);
                Wiring.Set(preloader.GetComponent<UIWelratraPreloaderView>(), "rotationDuration", 2);
                Wiring.Set(preloader.GetComponent<UIWelratraPreloaderView>(), "spinnerTransform", Wiring.Child(preloader, "spinner", typeof(RectTransform), typeof(Image)).transform);
                // A single RawImage is made for the logo and then handed to both the controller
                // and the view.
                RawImage logo = Wiring.Child(preloader, "logoImage", typeof(RectTransform), typeof(RawImage)).GetComponent<RawImage>();
                Wiring.Set(preloader.GetComponent<UIWelratraPreloaderViewController>(), "logoImage", logo);
                Wiring.Set(preloader.GetComponent<UIWelratraPreloaderView>(), "logoImage", logo);
                // infoText is not set above; it is read from the view only after
                // Wiring.Wire(canvas), which is where it is given its retry message and disabled.
                Wiring.Wire(canvas);
                ((Text)Wiring.Get(preloader.GetComponent<UIWelratraPreloaderView>(), "infoText")).text = "No connection. Retrying…";
                ((Text)Wiring.Get(preloader.GetComponent<UIWelratraPreloaderView>(), "infoText")).enabled = false;
            }
            // The product's static initializers run only after the using block has closed, so the
            // preloader scene is complete when they start.
            RuntimeInitialize();
        }

        // The main scene: what the build holds of it, in the order the services must wake.
        public static bool Build(string name)
        {
            // Any scene name but MAIN is refused with false, and nothing is built.
            if (name != MAIN)
            {
                return false;
            }
            // Unlike the preloader, the main scene's components reach Wiring.Shared by explicit
            // adds, not through Root.
            Wiring.Shared.Clear();
            using (Engine.BuildScene())
            {
                GameObject services = new GameObject("Services");
                foreach (string typeName in MainServices)
                {
                    // Service types are looked up by name. A name that resolves to no type is
                    // skipped without a message, so the list may name more services than exist.
                    Type type = Wiring.Find(typeName);
                    if (type != null)
                    {
                        // Each service sits under "Services", on a child named after the type's
                        // short name, and is added to Wiring.Shared in list order.
                        Wiring.Shared.Add(Wiring.Child(services, type.Name, type).GetComponent(type));
                    }
                }
                // the canvas renders through the main camera, the camera of its touches
                new GameObject("Main Camera", typeof(Camera));
                // The steps below depend on their order. BuildWindow makes the controllers that
                // BuildStream, BuildSearch and the rest find through Wiring.Shared. The services
                // are wired before their key is set, and the canvas is wired before SignIn,
                // Profile and the later steps adjust what the wiring left.
                GameObject canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
                BuildWindow(canvas);
                BuildStream(services, canvas);
                BuildSearch();
                Wiring.Wire(services);
                Wiring.Set(services.GetComponentInChildren<AmplitudeManager>(), "APIKey", "standin-amplitude-key");
                Wiring.Wire(canvas);
                // SignIn runs after the stream is built, because it looks up the master player
                // controller with Single, which throws unless exactly one exists.
                SignIn(canvas);
                Profile(canvas);
                Viva();
                // DebugTools has to follow BuildStream, because it looks for the ToolBar object
                // and the stream item pool.
                DebugTools(canvas);
                Settings();
                Onboarding();
                // a screen's controller is inactive until the window presents it; the window's first is presented at start
                foreach (Transform screen in canvas.GetComponentInChildren<UIWindow>().transform.Cast<Transform>().Skip(1).ToList())
                {
                    // Skip(1) keeps only the window's first child active, which is the navigation
                    // controller that BuildWindow makes first. Every other controller, the
                    // one-shot animation controller included, starts inactive.
                    screen.gameObject.SetActive(false);
                }
            }
            return true;
        }

        /// <summary>
        /// The services are created in the order of this list. Names without a namespace are
        /// resolved by Wiring.Find.
        /// </summary>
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
            // Two navigation controllers are made, both with a plain UIView as root view; the
            // second is renamed to tell it apart.
            UINavigationController navigation = (UINavigationController)Controller(window, typeof(UINavigationController), typeof(UIView));
            UINavigationController settings = (UINavigationController)Controller(window, typeof(UINavigationController), typeof(UIView));
            settings.name = "SettingsNavigationController";
            // Both navigation controllers are removed from Wiring.Shared, so the loop at the end
            // of this method, and later reads of Wiring.Shared, never see them.
            Wiring.Shared.Remove(navigation);
            Wiring.Shared.Remove(settings);

            // The candidates are every concrete controller type in the controllers' assembly,
            // except those in the Framework.UI namespace.
            List<Type> types = typeof(UIViewController).Assembly.GetTypes()
                .Where(t => typeof(UIViewController).IsAssignableFrom(t) && !t.IsAbstract && t.Namespace != "Framework.UI")
                .ToList();
            // the phone's profile or the TV's: both answer the same profile events
            string otherProfile = AndroidTvChecker.IsAndroidOrFireTv() ? "UIWelratraProfileViewController" : "UIWelratraAndroidTVProfileViewController";
            // Only the most derived types are built: a type is skipped when another candidate
            // derives from it. For example, if B derives from A, only B gets a controller.
            foreach (Type type in types.Where(t => !types.Any(other => other != t && t.IsAssignableFrom(other)) && t.Name != otherProfile))
            {
                UIViewController vc = Controller(window, type, ViewOf(type));
                if (type.Name == "UIWelratraRootViewController")
                {
                    // The root controller becomes the main navigation's root, and the settings
                    // controller becomes the settings navigation's root.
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
                    // Every serialized navigation-controller field of every registered controller
                    // is pointed at the settings navigation, whatever the field's name.
                    field.SetValue(vc, settings);
                }
            }
        }

        /// <summary>
        /// Makes a controller on a child of the parent named after its type, and its root view on a
        /// child named after the view type. It then registers the controller and puts the action
        /// buttons of both under the view's object.
        /// </summary>
        static UIViewController Controller(GameObject parent, Type type, Type viewType)
        {
            GameObject go = Wiring.Child(parent, type.Name, typeof(RectTransform), type);
            UIViewController vc = (UIViewController)go.GetComponent(type);
            vc.RootView = (UIView)Wiring.Child(go, viewType.Name, typeof(RectTransform), viewType).GetComponent(viewType);
            Wiring.Shared.Add(vc);
            // The controller's buttons are made first. The view's pass then skips any id that
            // already has a child of that name, so a shared id yields a single button.
            ActionButtons(vc, vc.RootView.gameObject);
            ActionButtons(vc.RootView, vc.RootView.gameObject);
            return vc;
        }

        // A controller's view: the view named after it where there is one.
        static Type ViewOf(Type controller)
        {
            // Controllers listed in ViewNames use the view given there. Any other gets its full
            // name with "ViewController", then "Controller", turned into "View". For example,
            // "A.FooViewController" becomes "A.FooView", and "A.BarController" becomes
            // "A.BarView".
            string name = ViewNames.TryGetValue(controller.Name, out string view) ? view : controller.FullName.Replace("ViewController", "View").Replace("Controller", "View");
            // A view type matches by short or full name in UIView's assembly. When none matches,
            // the plain UIView is used.
            return typeof(UIView).Assembly.GetTypes().FirstOrDefault(t => t.Name == name || t.FullName == name) ?? typeof(UIView);
        }

        /// <summary>
        /// These are controllers whose views don't follow the naming rule; several reuse one view
        /// type, for example the email edit controller uses the email sign-up view.
        /// </summary>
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
            { "UIWelratraDialogBoxViewController", "UIWelratraDialogBoxView" },
        };

        // A button for each action id that the handler switches on, named after the id; a view's buttons stand in a row
        // above its middle, where the remote's arrows reach them.
        static void ActionButtons(Component handler, GameObject parent)
        {
            // Only handlers that implement IActionWithIDEventHandler get buttons; any other
            // component returns at once.
            if (!(handler is IActionWithIDEventHandler))
            {
                return;
            }
            MethodInfo method = handler.GetType().GetMethod("OnActionWithID");
            // A method without a body gives an empty byte array, and the scan below then finds
            // nothing.
            byte[] il = method.GetMethodBody()?.GetILAsByteArray() ?? new byte[0];
            // The bound i + 4 < il.Length keeps the four operand bytes after the opcode byte
            // inside the array.
            for (int i = 0; i + 4 < il.Length; i++)
            {
                // ldstr of a user string
                if (il[i] != 0x72 || il[i + 4] != 0x70)
                {
                    continue;
                }
                // The four bytes after the opcode are read as a little-endian Int32 token and
                // resolved to the string literal in the method's module.
                string id = method.Module.ResolveString(BitConverter.ToInt32(il, i + 1));
                // An id must be upper-case letters, digits and underscores, start with a letter,
                // and be at least two characters long: "PLAY_VIDEO" passes, "Play" and "X" don't.
                // An id that already has a child of that name is skipped.
                if (Regex.IsMatch(id, "^[A-Z][A-Z0-9_]+$") && parent.transform.Find(id) == null)
                {
                    // The button's x is 100 times the number of UIActions already under the
                    // parent, counting inactive ones and those deeper in the tree; its y is 100.
                    // For example, the third button there is placed at (200, 100).
                    GameObject button = Wiring.Child(parent, id, typeof(RectTransform), typeof(UIAction), typeof(Selectable));
                    button.GetComponent<UIAction>().Id = id;
                    ((RectTransform)button.transform).anchoredPosition = new Vector2(100 * (parent.GetComponentsInChildren<UIAction>(true).Length - 1), 100);
                }
            }
        }

        // ---- The clip stream: the video players' pool, the stream view with its item pool, the channel selections'
        // tuners, the toolbar with the channel icon, and the one-shot channel animation. Templates are asset objects,
        // kept inactive so that their clones wake when shown with their data.

        static void BuildStream(GameObject services, GameObject canvas)
        {
            GameObject player = Engine.CreatePrefab("WDEditorPlayer");
            player.AddComponent<WDEditorPlayer>();
            VideoPlayerPool videoPool = Wiring.Child(services, "VideoPlayerPool", typeof(VideoPlayerPool)).GetComponent<VideoPlayerPool>();
            Wiring.Set(videoPool, "EditorPrefabItem", player.GetComponent<WDEditorPlayer>());

            // Single throws unless exactly one master player controller was registered by
            // BuildWindow.
            UIWelratraMasterPlayerViewController master = Wiring.Shared.OfType<UIWelratraMasterPlayerViewController>().Single();
            // The master's root view already holds the buttons that ActionButtons made from its
            // ids. The lookup of PROVIDER_ACTION below needs that button to exist, or it throws.
            GameObject view = master.RootView.gameObject;
            // the provider's action comes from the provider button of each stream item, not from one on the stream's view
            UnityEngine.Object.DestroyImmediate(view.transform.Find("PROVIDER_ACTION").gameObject);
            // the item pool first, so that it has its items when the stream view wakes to a session
            GameObject stream = Wiring.Child(view, "UIStreamView", typeof(RectTransform), typeof(UIStreamItemPool), typeof(UIStreamView));
            stream.GetComponent<UIStreamItemPool>().PrefabItem = StreamItemTemplate();
            Wiring.Set(master.RootView, "m_PoolStreamRoot", stream.transform);

            // The in-view channel selection starts inactive, and the master's view holds a
            // reference to it.
            GameObject selection = Wiring.Child(view, "InViewChannelSelection", typeof(RectTransform), typeof(CanvasGroup), typeof(UIWelratraChannelSelectionView), typeof(AnimateBase));
            selection.SetActive(false);
            Wiring.Set(master.RootView, "m_InViewChannelSelection", selection.GetComponent<UIWelratraChannelSelectionView>());
            // around the selection, shown with it: a tap there dismisses it
            GameObject dismiss = Wiring.Child(view, "ChannelSelectionDismissArea", typeof(RectTransform), typeof(UIAction));
            dismiss.GetComponent<UIAction>().Id = "DISMISS_CHANNEL_SELECTION";
            dismiss.SetActive(false);
            Wiring.Set(master.RootView, "m_ChannelSelectionDismissArea", dismiss);
            GameObject toolbar = Wiring.Child(view, "ToolBar", typeof(RectTransform), typeof(CanvasGroup), typeof(UIFadeAnim));
            // The toolbar's fade drives the CanvasGroup on the toolbar itself.
            toolbar.GetComponent<UIFadeAnim>().UICanvas = toolbar.GetComponent<CanvasGroup>();
            Wiring.Set(master.RootView, "m_ToolBar", toolbar);
            URLImage(Wiring.Child(toolbar, "ChannelIcon", typeof(RectTransform), typeof(RawImage), typeof(Welratra.UI.UICurrentBranchIcon)));

            // The one-shot controller is a plain UIViewController made beside the master, under
            // the window. That makes it a later child of the window, so Build deactivates it at
            // the end.
            UIViewController oneShot = Controller(master.transform.parent.gameObject, typeof(UIViewController), typeof(UIView));
            oneShot.name = "OneShotAnimationViewController";
            GameObject animation = Wiring.Child(oneShot.RootView.gameObject, "ChannelAnimation", typeof(RectTransform), typeof(RawImage), typeof(UIChannelOneShotAnimation));
            URLImage(animation);
            UnityEvent done = new UnityEvent();
            // When the channel animation completes, its OnComplete event dismisses the one-shot
            // controller.
            done.AddListener(() => oneShot.Dismiss());
            Wiring.Set(animation.GetComponent<UIChannelOneShotAnimation>(), "OnComplete", done);
            Wiring.Set(master, "m_OneShotAnimationVC", oneShot);

            // Every component under the canvas is passed to Tuners, inactive objects included, so
            // empty tuner fields everywhere get filled.
            foreach (Component holder in canvas.GetComponentsInChildren<Component>(true))
            {
                Tuners(holder);
            }
        }

        // A stream item with the parts the item view and its player handler reach: the video surface (a tap there
        // plays and pauses), the thumbnail, and the fading controls: clip and publisher names, the publisher's button,
        // the provider's button, the time slider, the play toggle and the boost (like) toggle.
        static UIStreamItemView StreamItemTemplate()
        {
            GameObject item = Engine.CreatePrefab("UIStreamItemView");
            item.AddComponent<RectTransform>();
            UIStreamItemView view = item.AddComponent<UIStreamItemView>();
            VideoPlayerHandler handler = item.AddComponent<VideoPlayerHandler>();
            view.OnClipChanged = new UIStreamItemView.ClipEvent();
            view.OnPlayerReady = new UnityEvent();
            // The transition controller is fetched rather than added, so it has to be on the item
            // by this point; it is given the player handler and a translate child.
            UITransitionController transition = item.GetComponent<UITransitionController>();
            transition.Player = handler;
            transition.Translate = Wiring.Child(item, "Translate", typeof(RectTransform), typeof(TranslateOnlySelf)).GetComponent<TranslateOnlySelf>();

            // The video surface's RawImage becomes the handler's image, and a UITap sits on the
            // same object.
            GameObject surface = Wiring.Child(item, "ui-canvas-welratra-player", typeof(RectTransform), typeof(RawImage), typeof(UITap));
            Wiring.Set(handler, "_image", surface.GetComponent<RawImage>());
            Wiring.Set(handler, "_thumbImage", URLImage(Wiring.Child(item, "thumbnail", typeof(RectTransform), typeof(RawImage), typeof(UIThumbimage))).GetComponent<UIThumbimage>());

            GameObject controls = Wiring.Child(item, "controls", typeof(RectTransform), typeof(CanvasGroup), typeof(UIFadeAnim));
            controls.GetComponent<UIFadeAnim>().UICanvas = controls.GetComponent<CanvasGroup>();
            // The item's fade list holds only the controls' fade.
            Wiring.Set(view, "m_UIFadeAnimList", new[] { controls.GetComponent<UIFadeAnim>() });
            Wiring.Child(controls, "clip-name", typeof(RectTransform), typeof(Text), typeof(UIClipName));
            Wiring.Child(controls, "publisher-name", typeof(RectTransform), typeof(Text), typeof(UIPublisherName));
            // ClickCall records the publisher button component and "OnClick", so each clone's
            // button calls the OnClick of the publisher button component on that clone.
            GameObject publisher = Wiring.Child(controls, "publisher-button", typeof(RectTransform), typeof(Button), typeof(UIPublisherButton), typeof(ClickCall));
            publisher.GetComponent<ClickCall>().Set(publisher.GetComponent<UIPublisherButton>(), "OnClick");
            GameObject provider = Wiring.Child(controls, "provider-button", typeof(RectTransform), typeof(RawImage), typeof(UIURLImage), typeof(Button), typeof(UIProviderIcon), typeof(UIAction));
            // The provider button carries the PROVIDER_ACTION id that was removed from the stream
            // view; its picture loads through UIURLImage.
            URLImage(provider).GetComponent<UIAction>().Id = "PROVIDER_ACTION";
            // hidden until a provider's icon arrives
            provider.GetComponent<RawImage>().enabled = false;
            // The time slider's knob is an Image with a Selectable, and the slider holds it as
            // m_knob.
            GameObject slider = Wiring.Child(controls, "time-slider", typeof(RectTransform), typeof(UIVideoTimeSlider));
            Wiring.Set(slider.GetComponent<UIVideoTimeSlider>(), "m_knob", Wiring.Child(slider, "knob", typeof(RectTransform), typeof(Image), typeof(Selectable)).GetComponent<Image>());
            // the knob and the play toggle take Left and Right themselves (seek, next clip): the arrows leave them up and down
            slider.transform.Find("knob").GetComponent<Selectable>().navigation = new Navigation { mode = Navigation.Mode.Vertical };

            UIToggleAction toggle = Wiring.Child(controls, "play-toggle", typeof(RectTransform), typeof(UIToggleAction), typeof(Selectable)).GetComponent<UIToggleAction>();
            toggle.GetComponent<Selectable>().navigation = new Navigation { mode = Navigation.Mode.Vertical };
            // The play toggle sends PLAY_VIDEO when it turns on and PAUSE_VIDEO when it turns off,
            // showing the "play" or "pause" sprite graphic.
            toggle.IdForOnAction = "PLAY_VIDEO";
            toggle.IdForOffAction = "PAUSE_VIDEO";
            toggle.GraphicForOn = Wiring.Child(toggle.gameObject, "play", typeof(RectTransform), typeof(Image));
            toggle.GraphicForOn.GetComponent<Image>().sprite = new Sprite { name = "play" };
            toggle.GraphicForOff = Wiring.Child(toggle.gameObject, "pause", typeof(RectTransform), typeof(Image));
            toggle.GraphicForOff.GetComponent<Image>().sprite = new Sprite { name = "pause" };
            Wiring.Child(controls, "share-button", typeof(RectTransform), typeof(Button), typeof(UIShareButton));
            Wiring.Set(view, "m_PlayToggleAction", toggle);
            // The play toggle's Selectable is what the item view selects first.
            Wiring.Set(view, "m_FirstSelected", toggle.GetComponent<Selectable>());
            Wiring.Child(controls, "boost-toggle", typeof(RectTransform), typeof(Toggle), typeof(UIBoostToggle));

            Wiring.Wire(item);
            // The template is wired while active and then deactivated, so that only its clones are
            // shown.
            item.SetActive(false);
            return view;
        }

        // ---- The UI Toolkit screen set (STANDIN_SCREENS=viva): the sign-up, login, notifications offer and home documents
        // over the main scene. The home view stays active: as a root view its Awake hides it until the offer shows it.
        static void Viva()
        {
            // These screens are built only when STANDIN_SCREENS is exactly "viva"; any other
            // value, or none, skips them.
            if (Environment.GetEnvironmentVariable("STANDIN_SCREENS") != "viva")
            {
                return;
            }
            // Each document is built from inline UXML, and its view is given its own UIDocument as
            // rootDocument.
            GameObject signUp = Document("VivaSignUp", typeof(UIVivaSignUpView), "<Label name='text-heading' text='Sign up'/><Button name='button-goto-login' text='Log in'/><Button name='button-continue-as-guest' text='Continue as guest'/>");
            GameObject login = Document("VivaLogin", typeof(UIVivaLoginView), "<Label name='text-heading' text='Log in'/><Button name='button-goto-signup' text='Sign up'/>");
            GameObject offer = Document("VivaNotificationsOffer", typeof(UIVivaNotificationsOfferView), "<Label name='text-heading' text='Get notified of new clips'/><Button name='button-skip' text='Skip'/>");
            GameObject home = Document("VivaHome", typeof(UIVivaHomeView), "<Label name='text-heading' text='Home'/>" + Lists);
            // The documents are linked to one another: sign-up leads to login and to the
            // notifications offer, login leads back to sign-up, and the offer leads to home.
            Wiring.Set(signUp.GetComponent<UIVivaSignUpView>(), "loginDocument", login.GetComponent<UnityEngine.UIElements.UIDocument>());
            Wiring.Set(signUp.GetComponent<UIVivaSignUpView>(), "notificationsOfferDocument", offer.GetComponent<UnityEngine.UIElements.UIDocument>());
            Wiring.Set(login.GetComponent<UIVivaLoginView>(), "signUpDocument", signUp.GetComponent<UnityEngine.UIElements.UIDocument>());
            Wiring.Set(offer.GetComponent<UIVivaNotificationsOfferView>(), "homeDocument", home.GetComponent<UnityEngine.UIElements.UIDocument>());
            Wiring.Set(home.GetComponent<UIVivaHomeView>(), "isStopped", true);
            // The home view gets the story and feed item trees that its lists use.
            Wiring.Set(home.GetComponent<UIVivaHomeView>(), "storyItem", Uxml(StoryItem));
            Wiring.Set(home.GetComponent<UIVivaHomeView>(), "feedItem", Uxml(FeedItem));
            // The home controller, made by BuildWindow, gets the home document as its root
            // document; Single throws unless exactly one such controller exists.
            Wiring.Set(Wiring.Shared.OfType<UIVivaHomeViewController>().Single(), "rootDocument", home.GetComponent<UnityEngine.UIElements.UIDocument>());
            // Login and the offer start inactive, while sign-up and home stay active.
            login.SetActive(false);
            offer.SetActive(false);
        }

        const string StoryItem = "<StoryElement><VisualElement name='story'><VisualElement name='image-user-avatar'/><Label name='text-label'/></VisualElement></StoryElement>";
        const string FeedItem = "<FeedElement><VisualElement name='feedItem'><VisualElement name='image-user-avatar'/><Label name='text-user-name'/><Label name='text-date'/><Label name='text-title'/><VisualElement name='image-media'/></VisualElement></FeedElement>";
        const string Lists = "<ListView name='listView-story'/><ListView name='listView-feed'/>";

        /// <summary>
        /// The object carries a UIDocument and the given view. The view's rootDocument is set to
        /// the document on the same object.
        /// </summary>
        static GameObject Document(string name, Type view, string uxml)
        {
            GameObject go = new GameObject(name, typeof(UnityEngine.UIElements.UIDocument), view);
            go.GetComponent<UnityEngine.UIElements.UIDocument>().visualTreeAsset = Uxml(uxml);
            Wiring.Set(go.GetComponent(view), "rootDocument", go.GetComponent<UnityEngine.UIElements.UIDocument>());
            return go;
        }

        static UnityEngine.UIElements.VisualTreeAsset Uxml(string elements)
        {
            UnityEngine.UIElements.VisualTreeAsset asset = ScriptableObject.CreateInstance<UnityEngine.UIElements.VisualTreeAsset>();
            asset.StandInUxml = "<UXML>" + elements + "</UXML>";
            return asset;
        }

        // Unity calls the product's [RuntimeInitializeOnLoadMethod] methods once the first scene has loaded.
        static void RuntimeInitialize()
        {
            // Every static method of any visibility in the product's assembly that carries
            // RuntimeInitializeOnLoadMethod is invoked, with no arguments, in the order that
            // reflection returns them.
            foreach (MethodInfo method in typeof(SystemConfigHolder).Assembly.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Where(m => m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute))))
            {
                method.Invoke(null, null);
            }
        }

        // ---- The debug components (STANDIN_DEBUG=1), in the stream's toolbar: the network and search tests, the Json
        // parser test, the native player tester, and a panel whose modes (Menu key) are the frame rate, the user id, the
        // flag atlas tester (Space: next flag) and the UI Toolkit list demo; each stream item shows its clip's URL.
        static void DebugTools(GameObject canvas)
        {
            // The debug tools are built only when STANDIN_DEBUG is exactly "1".
            if (Environment.GetEnvironmentVariable("STANDIN_DEBUG") != "1")
            {
                return;
            }
            // The debug object hangs under the first object named ToolBar under the canvas,
            // inactive ones included; First throws if there is none.
            GameObject debug = Wiring.Child(canvas.GetComponentsInChildren<Transform>(true).First(t => t.name == "ToolBar").gameObject, "Debug", typeof(RectTransform), typeof(NetworkTest), typeof(JsonParserTest));
            debug.GetComponent<JsonParserTest>().jsonString = "{\"debug\":true}";
            Wiring.Child(debug, "search-by-name", typeof(RectTransform), typeof(InputField), typeof(SearchByNameTest));
            GameObject exo = Wiring.Child(debug, "exo-tester", typeof(RectTransform), typeof(RawImage), typeof(WDExoPlayer), typeof(WDExoTester));
            exo.GetComponent<WDExoTester>().videoURL = new[] { "https://media.backend.example/video/1001.mp4" };
            // The exo tester gets a single URL in its list, and its index is set to 1.
            exo.GetComponent<WDExoTester>().index = 1;

            GameObject modes = Wiring.Child(debug, "debug-mode", typeof(RectTransform), typeof(DebugUIMode));
            Wiring.Child(modes, "fps", typeof(RectTransform), typeof(Text), typeof(UnityUIFPSCounter));
            // The user id label starts inactive; the fps counter is left active.
            Wiring.Child(modes, "user-id", typeof(RectTransform), typeof(Text), typeof(UIWelratraUserIDLabel)).SetActive(false);
            CountryCodeDropDown flags = Wiring.Child(modes, "flag-tester", typeof(RectTransform), typeof(Image), typeof(CountryCodeDropDown)).GetComponent<CountryCodeDropDown>();
            flags.textAsset = Resources.Load<TextAsset>("countries");
            flags.flagTexture1 = new Texture2D(4096, 64);
            flags.flagTexture2 = new Texture2D(4096, 64);
            flags.ActualTextureSize = new Vector2(16384, 64);
            flags.UnityTextureSize = new Vector2(4096, 64);
            flags.textureThreshold = 8192;
            flags.content = Wiring.Child(flags.gameObject, "content", typeof(RectTransform));
            flags.prefab = FlagTemplate();
            // The flag tester is fully set up, with texture sizes, its content parent and a flag
            // template, and then deactivated.
            flags.gameObject.SetActive(false);
            GameObject demo = Document("test-ui", typeof(TestUIController), Lists);
            // The list demo document is moved under the modes object, and its local placement is
            // kept.
            demo.transform.SetParent(modes.transform, false);
            Wiring.Set(demo.GetComponent<TestUIController>(), "storyItem", Uxml(StoryItem));
            Wiring.Set(demo.GetComponent<TestUIController>(), "feedItem", Uxml(FeedItem));
            Wiring.Set(demo.GetComponent<TestUIController>(), "usersList", new List<string> { "Ann", "Bo" });
            demo.SetActive(false);

            // The debug clip URL label is added to the stream item template's controls, so every
            // clone made from the template carries it.
            GameObject template = canvas.GetComponentInChildren<UIStreamItemPool>(true).PrefabItem.gameObject;
            Wiring.Child(template.transform.Find("controls").gameObject, "clip-url", typeof(RectTransform), typeof(Text), typeof(UIClipUrl));
        }

        // ---- Search: the search field, a form field whose changes reach the search controller, each result list's
        // scroll content with a few items that a tap selects, and the ways out.
        static void BuildSearch()
        {
            // The cast requires the search controller's root view to be a UIWelratraSearchView,
            // and Single requires exactly one search controller.
            UIWelratraSearchView view = (UIWelratraSearchView)Wiring.Shared.OfType<UIWelratraSearchViewController>().Single().RootView;
            GameObject form = Wiring.Child(view.gameObject, "search", typeof(RectTransform), typeof(Framework.UI.Form.UIFormView));
            // The search field's form key is "text", not its object name.
            GameObject field = FormField(form, "search-field", typeof(InputField), "text");
            view.m_UIClipResults = Results<UIWelratraSearchClipView, UIWelratraSearchClipItem>(view.gameObject, "clips");
            view.m_UIShowsResults = Results<UIWelratraSearchTunableView, UIWelratraSearchTunableItem>(view.gameObject, "shows");
            // The search view is wired after its form and result lists exist.
            Wiring.Wire(view.gameObject);
            // the form's Done button closes the screen, and so does the back key (a cancel on the screen or its field)
            ((Button)Wiring.Get(form.GetComponent<Framework.UI.Form.UIFormView>(), "m_Done")).onClick.AddListener(view.Close);
            // A Cancel trigger is put on both the view and its field, so the back key closes the
            // screen whichever of the two has the selection.
            foreach (GameObject go in new[] { view.gameObject, field })
            {
                UnityEngine.EventSystems.EventTrigger.Entry back = new UnityEngine.EventSystems.EventTrigger.Entry { eventID = UnityEngine.EventSystems.EventTriggerType.Cancel };
                back.callback.AddListener(_ => view.Close());
                go.AddComponent<UnityEngine.EventSystems.EventTrigger>().triggers.Add(back);
            }
        }

        /// <summary>
        /// Makes a result list with a scroll rect and its content, and fills the list with five
        /// item slots.
        /// </summary>
        static TList Results<TList, TItem>(GameObject parent, string name) where TList : Component where TItem : Component
        {
            TList list = Wiring.Child(parent, name, typeof(RectTransform), typeof(TList)).GetComponent<TList>();
            ScrollRect scroll = Wiring.Child(list.gameObject, "scroll", typeof(RectTransform), typeof(ScrollRect)).GetComponent<ScrollRect>();
            scroll.content = Wiring.Child(scroll.gameObject, "content", typeof(RectTransform)).GetComponent<RectTransform>();
            Wiring.Set(list, "m_ScrollRect", scroll);
            // All five items are named "None", and each carries a UITap.
            Wiring.Set(list, "m_items", Enumerable.Range(0, 5).Select(i => Wiring.Child(scroll.content.gameObject, "None", typeof(RectTransform), typeof(TItem), typeof(UITap)).GetComponent<TItem>()).ToList());
            return list;
        }

        // A tuner field gets its tuner, and the tuner's item field an item template showing its channel's title and icon.
        static void Tuners(Component holder)
        {
            // Only serialized fields whose type is a concrete UITunableView are filled.
            foreach (FieldInfo field in Wiring.SerializedFields(holder.GetType()).Where(f => typeof(UITunableView).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract))
            {
                // A field that already holds a live object is left alone; the Unity object cast
                // makes a destroyed object count as empty.
                if (field.GetValue(holder) as UnityEngine.Object != null)
                {
                    continue;
                }
                // The tuner is made on a child named after the field, and the field is set to it.
                Component tuner = Wiring.Child(holder.gameObject, field.Name, typeof(RectTransform), field.FieldType).GetComponent(field.FieldType);
                field.SetValue(holder, tuner);
                foreach (FieldInfo itemField in Wiring.SerializedFields(field.FieldType).Where(f => typeof(UITunableItemView).IsAssignableFrom(f.FieldType)))
                {
                    // Each item field of the tuner gets its own inactive prefab, named after the
                    // item type and carrying a text with a tagline set to use the title, and an
                    // icon loaded from a URL.
                    GameObject item = Engine.CreatePrefab(itemField.FieldType.Name);
                    item.AddComponent<RectTransform>();
                    item.AddComponent(itemField.FieldType);
                    item.AddComponent<Text>();
                    Wiring.Set(item.AddComponent<UIChannelTagline>(), "useTitle", true);
                    URLImage(Wiring.Child(item, "icon", typeof(RectTransform), typeof(RawImage), typeof(UIChannelIcon)));
                    Wiring.Wire(item);
                    item.SetActive(false);
                    itemField.SetValue(tuner, item.GetComponent(itemField.FieldType));
                }
            }
        }

        // A picture loaded from a URL shows on the RawImage of its object.
        static GameObject URLImage(GameObject go)
        {
            // Both of the component's image fields are set to the same RawImage on the object.
            Wiring.Set(go.GetComponent<UIURLImage>(), "RawImage", go.GetComponent<RawImage>());
            Wiring.Set(go.GetComponent<UIURLImage>(), "RawImageExtra", go.GetComponent<RawImage>());
            return go;
        }

        // ---- Profiles: list item templates (inactive, with their picture), pictures loaded from URLs, the lists'
        // grid parents, the options panels' own canvas group and background button and their buttons' labels, a
        // recommended user's follow toggle on (on: not followed), the tab toggles (named with their index, in a row; the
        // first one selected first on a TV), another user's followed users opening in that user's screen (sub-users), and
        // the edit form's gender options, custom gender panel and picture camera.
        static void Profile(GameObject canvas)
        {
            // Every component under the canvas whose type is in the profile namespace is adjusted,
            // inactive ones included.
            foreach (Component c in canvas.GetComponentsInChildren<Component>(true).Where(c => c != null && c.GetType().Namespace == "Welratra.UI.Profile"))
            {
                foreach (FieldInfo field in Wiring.SerializedFields(c.GetType()))
                {
                    // A field whose name ends in "Prefab" and holds a component is treated as a
                    // list item template.
                    if (field.Name.EndsWith("Prefab") && field.GetValue(c) is Component item)
                    {
                        if (item.GetComponent<UIURLImage>() == null)
                        {
                            // The first RawImage in the template is used, inactive ones included.
                            // When there is none, a "thumbnail" child is made to hold the picture.
                            RawImage raw = item.GetComponentInChildren<RawImage>(true) ?? Wiring.Child(item.gameObject, "thumbnail", typeof(RectTransform), typeof(RawImage)).GetComponent<RawImage>();
                            Wiring.Set(item.gameObject.AddComponent<UIURLImage>(), "RawImage", raw);
                        }
                        foreach (Transform t in item.GetComponentsInChildren<Transform>(true).Where(t => !(t is RectTransform)))
                        {
                            // Each object in the template that has only a plain Transform gets a
                            // RectTransform.
                            t.gameObject.AddComponent<RectTransform>();
                        }
                        if (item is UIWelratraRecommendedUserButtonView recommended)
                        {
                            // The follow toggle is turned on without notifying its listeners.
                            recommended.followToggle.SetIsOnWithoutNotify(true);
                        }
                        item.gameObject.SetActive(false);
                    }
                    else if (field.GetValue(c) is RawImage picture && picture.GetComponent<UIURLImage>() == null)
                    {
                        // A RawImage field whose object lacks UIURLImage gets one that points at
                        // that RawImage.
                        Wiring.Set(picture.gameObject.AddComponent<UIURLImage>(), "RawImage", picture);
                    }
                    else if (field.Name.EndsWith("Parent") && field.GetValue(c) is Transform parent && parent.GetComponent<GridLayoutGroup>() == null)
                    {
                        parent.gameObject.AddComponent<RectTransform>();
                        parent.gameObject.AddComponent<GridLayoutGroup>();
                        // The field is set again to the object's transform as it is after the
                        // RectTransform was added.
                        field.SetValue(c, parent.gameObject.transform);
                    }
                }
                if (c is UIWelratraUserProfileView other)
                {
                    // The followed-users view inside another user's profile view is flagged as a
                    // sub-user list.
                    Wiring.Set((Component)Wiring.Get(other, "m_FollowedUsersView"), "isSubUser", true);
                }
                if (c is UIWelratraEditProfileViewController editor)
                {
                    // the picture's camera: it renders the picked photo on its target texture
                    GameObject camera = Engine.CreatePrefab("ProfilePictureCamera");
                    // The camera renders into an 800 by 800 render texture with a 24-bit depth
                    // buffer, and its helper holds both the camera and a picture RawImage.
                    camera.AddComponent<Camera>().targetTexture = new RenderTexture(800, 800, 24);
                    ProfilePictureHelper helper = camera.AddComponent<ProfilePictureHelper>();
                    Wiring.Set(helper, "m_Camera", camera.GetComponent<Camera>());
                    Wiring.Set(helper, "m_RawImage", Wiring.Child(camera, "picture", typeof(RectTransform), typeof(RawImage)).GetComponent<RawImage>());
                    Wiring.Set(editor, "m_ProfilePictureCameraPrefab", camera);
                }
                // The edit view's gender dropdown gets one option per Gender name, and its custom
                // gender panel gets a CanvasGroup.
                if (c is UIWelratraEditProfileView edit)
                {
                    ((Dropdown)Wiring.Get(edit, "m_Gender")).AddOptions(Enum.GetNames(typeof(Gender)).ToList());
                    ((GameObject)Wiring.Get(edit, "m_CustomGenderPanel")).AddComponent<CanvasGroup>();
                }
                // An options view without its own Button gets a CanvasGroup and a Button on
                // itself. Each other button under it gets a "label" text child.
                if (c.GetType().Name.EndsWith("OptionsView") && c.GetComponent<Button>() == null)
                {
                    c.gameObject.AddComponent<CanvasGroup>();
                    c.gameObject.AddComponent<Button>();
                    foreach (Button button in c.GetComponentsInChildren<Button>(true).Where(b => b.gameObject != c.gameObject))
                    {
                        Wiring.Child(button.gameObject, "label", typeof(RectTransform), typeof(Text));
                    }
                }
                // Tab toggles are made only when the component has a serialized m_TabToggles field
                // that is still null.
                if (Wiring.SerializedFields(c.GetType()).Any(f => f.Name == "m_TabToggles") && Wiring.Get(c, "m_TabToggles") == null)
                {
                    ToggleGroup group = (ToggleGroup)Wiring.Get(c, "m_TabToggleGroup");
                    // The handler is OnToggleValueChanged if the type has it, and
                    // OnTabToggleClicked otherwise.
                    MethodInfo changed = c.GetType().GetMethod("OnToggleValueChanged") ?? c.GetType().GetMethod("OnTabToggleClicked");
                    // Four toggles, Tab0 to Tab3, are made under the tab toggle group at x = 0,
                    // 100, 200 and 300. Each forwards its change to the handler, passing the new
                    // bool if the handler's first parameter is a bool, or the toggle itself
                    // otherwise.
                    Wiring.Set(c, "m_TabToggles", Enumerable.Range(0, 4).Select(i =>
                    {
                        Toggle toggle = Wiring.Child(group.gameObject, "Tab" + i, typeof(RectTransform), typeof(Toggle)).GetComponent<Toggle>();
                        ((RectTransform)toggle.transform).anchoredPosition = new Vector2(100 * i, 0);
                        toggle.group = group;
                        toggle.onValueChanged.AddListener(on => changed.Invoke(c, new[] { changed.GetParameters()[0].ParameterType == typeof(bool) ? on : (object)toggle }));
                        return toggle;
                    }).ToArray());
                    // A view with no first selection gets Tab0 as its first selection.
                    if (c is UIView view && view.FirstSelected == null)
                    {
                        Wiring.Set(view, "m_FirstSelected", ((Toggle[])Wiring.Get(c, "m_TabToggles"))[0]);
                    }
                }
            }
        }

        // ---- Settings: the settings form's two toggles and the quit button, the report form's concern types and
        // message field.
        static void Settings()
        {
            // The settings form gets one toggle field for each of the two keys, each field named
            // after its key.
            UIView settings = Wiring.Shared.OfType<UIWelratraSettingViewController>().Single().RootView;
            foreach (string key in new[] { UIWelratraSettingsView.KEY_FORM_FIELD_ALLOW_MATURE_CONTENT, UIWelratraSettingsView.KEY_FORM_FIELD_DEV_USE_STAGING })
            {
                FormField(settings.gameObject, key, typeof(Toggle));
            }
            // The quit button carries the QuitApplication component on the same object.
            Wiring.Child(settings.gameObject, "QuitApplication", typeof(RectTransform), typeof(Button), typeof(QuitApplication));
            UIView report = Wiring.Shared.OfType<UIWelratraReportAConcernViewController>().Single().RootView;
            // The concern dropdown lists every ConcernType name, in the enum's order.
            FormField(report.gameObject, "CONCERN_TYPE", typeof(Dropdown)).GetComponent<Dropdown>().AddOptions(Enum.GetNames(typeof(Welratra.Enum.ConcernType)).ToList());
            FormField(report.gameObject, "CONCERN_MESSAGE", typeof(InputField));
        }

        // A form's control with the form field that gives its value under the key (by default its name).
        static GameObject FormField(GameObject form, string name, Type control, string key = null)
        {
            // Makes the control and a UIFormField on the same object. The key defaults to the
            // object's name; for example, BuildSearch passes "search-field" with the key "text".
            GameObject field = Wiring.Child(form, name, typeof(RectTransform), control, typeof(Framework.UI.Form.UIFormField));
            field.GetComponent<Framework.UI.Form.UIFormField>().Key = key ?? name;
            return field;
        }

        // ---- Onboarding: the sign-up carousel's three pages (moods with the intro video, boosts, registration) and
        // the intro video's player; the video utility's editor player.
        static void Onboarding()
        {
            // Single requires exactly one sign-up controller.
            UIView signup = Wiring.Shared.OfType<Welratra.UI.SignUp.UIWelratraSignupViewController>().Single().RootView;
            Transform pages = ((Component)Wiring.Get(signup, "m_HorizontalScrollSnap")).transform;
            GameObject mood = (GameObject)Wiring.Get(signup, "m_Mood");
            // The mood page and the "better as you watch" page are appended under the scroll snap
            // in that order, followed by a new Registration page. The mood icon container moves
            // into the mood page.
            mood.transform.SetParent(pages, false);
            ((Transform)Wiring.Get(signup, "m_MoodIconContainer")).SetParent(mood.transform, false);
            ((GameObject)Wiring.Get(signup, "m_BetterAsYouWatch")).transform.SetParent(pages, false);
            Wiring.Child(pages.gameObject, "Registration", typeof(RectTransform));

            GameObject intro = Wiring.Child(mood, "IntroVideo", typeof(RectTransform), typeof(Welratra.UI.SignUp.UIIntroVideoView), typeof(CopyAndEnable));
            // CopyAndEnable is given the file name intro.mp4.
            intro.GetComponent<CopyAndEnable>().filename = "intro.mp4";
            SimpleVideoPlayer video = Wiring.Child(intro, "video", typeof(RectTransform), typeof(RawImage), typeof(SimpleVideoPlayer)).GetComponent<SimpleVideoPlayer>();
            Wiring.Set(video, "m_PlayOnEnable", true);
            Wiring.Set(video, "m_RepeatMode", RepeatMode.One);
            // The player is set to play when enabled and to repeat one clip, and then disabled, so
            // playback waits until something enables it.
            video.enabled = false;
            Wiring.Set(intro.GetComponent<Welratra.UI.SignUp.UIIntroVideoView>(), "m_VideoPlayer", video);
            Wiring.Set(intro.GetComponent<Welratra.UI.SignUp.UIIntroVideoView>(), "m_CopyAndEnable", intro.GetComponent<CopyAndEnable>());
            // The video utility service gets its own editor player prefab; Single throws if that
            // service was not created from MainServices.
            Wiring.Set(Wiring.Shared.OfType<VideoPlayerUtils>().Single(), "EditorPrefabItem", Engine.CreatePrefab("WDEditorPlayer").AddComponent<WDEditorPlayer>());
        }

        // ---- Sign-in and sign-up: what the forms' objects carry beside their field's component (an input field's
        // cross, the canvas groups the forms fade, a logo's RawImage, a flag's Image), the country list, the flag
        // list's item, and the stream controller that the sign-in screens return to.

        static void SignIn(GameObject canvas)
        {
            // a view whose own Awake hides UIView's (which hides a controller's view at start) is kept hidden in the scene
            foreach (UIViewController vc in Wiring.Shared.OfType<UIViewController>().Where(vc => vc.RootView.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Any(m => m.Name == "Awake" && m.GetParameters().Length == 0 && !m.IsVirtual)))
            {
                // The view is deactivated; its controller stays as it is.
                vc.RootView.gameObject.SetActive(false);
            }
            // Every input field that lacks the field view gets one, together with a hidden
            // "m_Cross" image child.
            foreach (InputField field in canvas.GetComponentsInChildren<InputField>(true).Where(f => f.GetComponent<UIWelratraInputFieldView>() == null))
            {
                // the invalid-input mark, shown when the input is refused
                GameObject cross = Wiring.Child(field.gameObject, "m_Cross", typeof(RectTransform), typeof(Image));
                cross.GetComponent<Image>().enabled = false;
                Wiring.Set(field.gameObject.AddComponent<UIWelratraInputFieldView>(), "m_Cross", cross);
            }
            // Each button and input field gets a CanvasGroup, unless it already has one.
            foreach (Selectable selectable in canvas.GetComponentsInChildren<Selectable>(true).Where(s => (s is Button || s is InputField) && s.GetComponent<CanvasGroup>() == null))
            {
                selectable.gameObject.AddComponent<CanvasGroup>();
            }
            // A UIURLImage without a RawImage on its object gets a RectTransform and a RawImage,
            // and both of its image fields are pointed at that RawImage.
            foreach (UIURLImage image in canvas.GetComponentsInChildren<UIURLImage>(true).Where(i => i.GetComponent<RawImage>() == null))
            {
                image.gameObject.AddComponent<RectTransform>();
                image.gameObject.AddComponent<RawImage>();
                URLImage(image.gameObject);
            }
            foreach (UIFlagIcon icon in canvas.GetComponentsInChildren<UIFlagIcon>(true))
            {
                FlagIcon(icon.gameObject);
            }
            // One countries text asset is loaded from Resources and given to every empty TextAsset
            // field below.
            TextAsset countries = Resources.Load<TextAsset>("countries");
            UIViewController stream = Wiring.Shared.OfType<UIWelratraMasterPlayerViewController>().Single();
            foreach (Component component in canvas.GetComponentsInChildren<Component>(true))
            {
                // Only serialized fields that are still empty are filled: a TextAsset field gets
                // the countries asset, and a UIViewController field named m_StreamViewController
                // gets the master player controller.
                foreach (FieldInfo field in Wiring.SerializedFields(component.GetType()).Where(f => f.GetValue(component) as UnityEngine.Object == null))
                {
                    if (field.FieldType == typeof(TextAsset))
                    {
                        field.SetValue(component, countries);
                    }
                    else if (field.FieldType == typeof(UIViewController) && field.Name == "m_StreamViewController")
                    {
                        field.SetValue(component, stream);
                    }
                }
                if (component is UIFlagScrollView list)
                {
                    // Each flag list gets its own flag item template.
                    list.prefab = FlagTemplate();
                }
                else if (component is Welratra.UI.SignUp.UIWelratraSignupView signup)
                {
                    // The sign-up view gets its mood icon template.
                    Wiring.Set(signup, "m_MoodIconPrefab", MoodTemplate());
                }
            }
        }

        // A country in the flag list: a button with the flag, the country's name and its calling code.
        static GameObject FlagTemplate()
        {
            // The template is a prefab with a Button, a flag view and an "m_FlagIcon" child, which
            // is wired as the view's flag icon.
            GameObject item = Engine.CreatePrefab("UIFlagView");
            item.AddComponent<RectTransform>();
            item.AddComponent<Button>();
            UIFlagView view = item.AddComponent<UIFlagView>();
            Wiring.Set(view, "m_FlagIcon", FlagIcon(Wiring.Child(item, "m_FlagIcon", typeof(RectTransform), typeof(UIFlagIcon))).GetComponent<UIFlagIcon>());
            Wiring.Wire(item);
            return item;
        }

        // A mood on the sign-up carousel: its icon and its title.
        static GameObject MoodTemplate()
        {
            // A mood prefab whose icon child loads its picture from a URL, with a title text
            // beside it.
            GameObject item = Engine.CreatePrefab("MoodIcon");
            item.AddComponent<RectTransform>();
            URLImage(Wiring.Child(item, "icon", typeof(RectTransform), typeof(RawImage), typeof(UIURLImage)));
            Wiring.Child(item, "title", typeof(RectTransform), typeof(Text));
            Wiring.Wire(item);
            return item;
        }

        /// <summary>
        /// Gives the object a RectTransform, and adds an Image only if it has none.
        /// </summary>
        static GameObject FlagIcon(GameObject go)
        {
            go.AddComponent<RectTransform>();
            if (go.GetComponent<Image>() == null)
            {
                go.AddComponent<Image>();
            }
            return go;
        }
    }

    // A click listener as the editor keeps one on a template's button: its clones call their own target's method.
    public class ClickCall : MonoBehaviour
    {
        /// <summary>
        /// Both fields are serialized, so they are copied when the template is cloned.
        /// </summary>
        [SerializeField] private Component m_Target;
        [SerializeField] private string m_Method;

        /// <summary>
        /// Records the component and the name of its method; this must happen before Awake runs,
        /// because Awake reads the fields.
        /// </summary>
        public void Set(Component target, string method)
        {
            m_Target = target;
            m_Method = method;
        }

        private void Awake()
        {
            // At click time, the method is found by name among the target's public methods and
            // invoked with no arguments. Awake needs a Button on the same object.
            GetComponent<Button>().onClick.AddListener(() => m_Target.GetType().GetMethod(m_Method).Invoke(m_Target, null));
        }
    }
}
