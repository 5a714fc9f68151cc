using Framework.UI;
using Host;
using StandIn;
using UnityEngine;
using Welratra.UI.Loading;
using Welratra.UI.Native;
using Xunit;

namespace Tests
{
    // The window and the navigation controller present what the controllers ask for; action buttons reach them.
    public class NavigationTests : HostTest
    {
        public NavigationTests(BackendFixture fixture) : base(fixture)
        {
        }

        static T Controller<T>() where T : UIViewController
        {
            // a controller is inactive until it is presented
            return Object.FindObjectOfType<UIWindow>().GetComponentInChildren<T>(true);
        }

        static bool Shown(UIViewController vc)
        {
            return vc.RootView.gameObject.activeInHierarchy;
        }

        [Fact]
        public void PushPopPresentAndDismissRoundTrip()
        {
            Scenes.Build(Scenes.MAIN);
            Engine.RunFor(0.5f);
            UINavigationController navigation = Object.FindObjectOfType<UIWindow>().transform.GetChild(0).GetComponent<UINavigationController>();
            UIWelratraWaitingViewController waiting = Controller<UIWelratraWaitingViewController>();
            UIWelratraDialogBoxViewController dialog = Controller<UIWelratraDialogBoxViewController>();
            Assert.True(Shown(navigation));
            Assert.False(Shown(waiting));

            navigation.Push(waiting);
            Engine.RunFor(0.5f);
            Assert.Same(waiting, navigation.Current);
            Assert.True(Shown(waiting));

            navigation.Push(dialog);
            Engine.RunFor(0.5f);
            Assert.Same(dialog, navigation.Current);
            Assert.True(Shown(dialog));
            Assert.False(Shown(waiting));

            navigation.Pop();
            Engine.RunFor(0.5f);
            Assert.Same(waiting, navigation.Current);
            Assert.False(Shown(dialog));
            Assert.True(Shown(waiting));

            waiting.PresentAsModal(dialog);
            Engine.RunFor(0.5f);
            Assert.Same(waiting, dialog.ParentViewController);
            Assert.True(Shown(dialog));
            Assert.False(Shown(waiting));

            dialog.Dismiss();
            Engine.RunFor(0.5f);
            Assert.Null(dialog.ParentViewController);
            Assert.False(Shown(dialog));
            Assert.True(Shown(waiting));
        }

        [Fact]
        public void ATappedActionButtonReachesItsController()
        {
            Scenes.Build(Scenes.MAIN);
            Engine.RunFor(0.5f);
            UIWelratraDialogBoxViewController dialog = Controller<UIWelratraDialogBoxViewController>();
            UINavigationController navigation = Object.FindObjectOfType<UIWindow>().transform.GetChild(0).GetComponent<UINavigationController>();
            navigation.PresentAsModal(dialog);
            Engine.RunFor(0.5f);
            Assert.True(Shown(dialog));

            Commands.Tap("CANCEL");
            Engine.RunFor(0.5f);

            Assert.False(Shown(dialog));
            Assert.Null(dialog.ParentViewController);
        }
    }
}
