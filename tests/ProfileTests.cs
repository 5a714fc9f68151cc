using System.Linq;
using Framework.UI;
using Host;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Welratra.UI.Profile;
using Xunit;

namespace Tests
{
    // Profiles and the social graph on the backend stand-in, logged in.
    public class ProfileTests : HostTest
    {
        public ProfileTests(BackendFixture fixture) : base(fixture)
        {
        }

        static UIViewController Current => Object.FindObjectOfType<UIWindow>()?.transform.GetChild(0).GetComponent<UINavigationController>().Current;

        static void LogIn()
        {
            // the plain model fresh, as in a new process: no handlers of an earlier scene's controllers
            object model = SimpleSingleton<EditProfileModel>.Instance, fresh = System.Activator.CreateInstance(model.GetType());
            foreach (var field in model.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
            {
                field.SetValue(model, field.GetValue(fresh));
            }
            Engine.SceneBuilder = Scenes.Build;
            Scenes.BuildPreloader();
            Assert.True(Engine.RunUntil(() => LoginManager.hasInstance && LoginManager.Instance.currentCredentials?.id != null, 15f));
            bool done = false;
            LoginManager.Instance.Login("sampleuser", "sample-pass", e => done = e == null);
            Assert.True(Engine.RunUntil(() => done, 15f));
            Engine.RunFor(1f);
        }

        static void Shows<T>()
        {
            Assert.True(Engine.RunUntil(() => Current is T), "showing " + Current?.name);
            Engine.RunFor(1f);
        }

        static int Shown<T>() where T : Component => Object.FindObjectOfType<UIWelratraProfileView>().GetComponentsInChildren<T>().Length;

        static void Click(Component target)
        {
            UnityEngine.EventSystems.ExecuteEvents.Execute(target.gameObject, new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current), UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler);
            Engine.RunFor(2f);
        }

        [Fact]
        public void OwnProfileShowsEachTab()
        {
            LogIn();
            Commands.Tap("OPEN_PROFILE");
            Shows<UIWelratraProfileViewController>();
            Assert.Equal(2, Shown<UIWelratraVideoButtonView>());
            Commands.Tap("Tab1");
            Engine.RunFor(2f);
            Assert.Equal(3, Shown<UIWelratraVideoButtonView>());
            Commands.Tap("Tab2");
            Engine.RunFor(2f);
            Assert.Equal(1, Shown<UIWelratraUserButtonView>());
            Commands.Tap("Tab3");
            Engine.RunFor(2f);
            Assert.NotEqual(0, Shown<UIWelratraUserActivityButtonView>());
        }
    
        [Fact]
        public void FindFriendsFollowsAndUnfollows()
        {
            LogIn();
            Commands.Tap("OPEN_PROFILE");
            Shows<UIWelratraProfileViewController>();
            Commands.Tap("ADD_FRIENDS");
            Shows<UIWelratraAddFriendsViewController>();
            UIWelratraRecommendedUserButtonView ben = Object.FindObjectsOfType<UIWelratraRecommendedUserButtonView>().Single(b => b.usernameText.text == "ben");
            Click(ben.followToggle);
            Assert.Contains((200000, 200002), Backend.Follows);
            Commands.Tap("BACK");
            Shows<UIWelratraProfileViewController>();
            Commands.Tap("Tab2");
            Engine.RunFor(2f);
            Assert.Equal(2, Shown<UIWelratraUserButtonView>());
            Click(Object.FindObjectsOfType<UIWelratraUserButtonView>().Single(b => b.usernameText.text == "Ben Ortiz").followToggle);
            Assert.DoesNotContain((200000, 200002), Backend.Follows);
        }
    
        [Fact]
        public void AnotherUsersProfileBlocksUnblocksAndShares()
        {
            LogIn();
            Commands.Tap("OPEN_PROFILE");
            Shows<UIWelratraProfileViewController>();
            Commands.Tap("ADD_FRIENDS");
            Shows<UIWelratraAddFriendsViewController>();
            Click(Object.FindObjectsOfType<UIWelratraRecommendedUserButtonView>().Single(b => b.usernameText.text == "ben").recommendedUserButton);
            Shows<UIWelratraUserProfileViewController>();
            UIWelratraUserProfileView view = Object.FindObjectOfType<UIWelratraUserProfileView>();
            Assert.Equal("ben", ((Text)Host.Wiring.Get(view, "m_Username")).text);
            Option(view, "m_SecondButton");
            Assert.Contains((200000, 200002), Backend.Blocks);
            Option(view, "m_SecondButton");
            Assert.DoesNotContain((200000, 200002), Backend.Blocks);
            Option(view, "m_FirstButton");
            Assert.True(Engine.RunUntil(() => NativeShare.LastShare?.Contains("Ben Ortiz") == true), NativeShare.LastShare);
        }

        static void Option(UIWelratraUserProfileView view, string button)
        {
            Click((Button)Host.Wiring.Get(view, "m_UserOptionsButton"));
            Click((Button)Host.Wiring.Get((Component)Host.Wiring.Get(view, "m_UserOptionsPanel"), button));
        }
    }
}
