/*
 * A singleton that polls Unity's legacy Input every frame and turns specific keys into calls on
 * whichever IUniversalControl is current. It also records when the user last pressed a key or
 * touched the screen. Setting Current tells the old handler it lost focus before the new one is
 * told it gained focus.
 */
using System;
using UnityEngine;

namespace Norvanor.UniversalControl
{
    /// <summary>
    /// UniversalControl is a monobehaviour that intercepts controls and dispatches them to the Current IUniversalControl
    /// object. The object this represents currently having game focus and being sent game-specific input. 
    /// </summary>
    public class UniversalControl : Singleton<UniversalControl>
    {
        /// <summary>
        /// The current object that is going to consume game-specific input events.
        /// </summary>
        IUniversalControl m_Current = null;

        /// <summary>
        /// Tracks if a key was pressed recently.
        /// </summary>
        bool m_AnyKeyDown = false;

        /// <summary>
        /// Tracks the last time a key was pressed or released.
        /// </summary>
        public DateTime? LastUserActivity { get; private set; }

        /// <summary>
        /// Read/Set the current game-specific {@link IUniversalControl} handler.
        /// </summary>
        public IUniversalControl Current
        {
            get { return m_Current; }
            set
            {
                // Assigning the handler already in place does nothing, so OnFocus is not repeated.
                // Null is allowed on either side.
                if (m_Current != value)
                {
                    m_Current?.OnFocus(false);

                    m_Current = value;

                    m_Current?.OnFocus(true);

                    Debug.Log("UniversalControl: Current changed to " + m_Current);
                }
            }
        }

        private void Awake()
        {
            // Stays null until the first key press or touch.
            LastUserActivity = null;
        }

        // Update is called once per frame
        private void Update()
        {
            // Keys are dispatched only while a handler is set and shown, but CheckAnyKey still runs so
            // activity is recorded. Several keys pressed in the same frame each reach the handler,
            // in the order below.
            if (Current != null && Current.gameObject.activeInHierarchy)
            {
                // Both the Menu key and M open the menu.
                if (UnityEngine.Input.GetKeyDown(KeyCode.Menu) || UnityEngine.Input.GetKeyDown(KeyCode.M))
                {
                    Current.OnMenuButton();
                }

                if (UnityEngine.Input.GetKeyDown(KeyCode.Escape))
                {
                    Current.OnBackButton();
                }

                if (UnityEngine.Input.GetKeyDown(KeyCode.RightArrow))
                {
                    Current.OnNextButton();
                }

                if (UnityEngine.Input.GetKeyDown(KeyCode.LeftArrow))
                {
                    Current.OnPreviousButton();
                }

                if (UnityEngine.Input.GetKeyDown(KeyCode.JoystickButton0))
                {
                    Current.OnEnterButton();
                }
            }

            CheckAnyKey();
        }

        /// <summary>
        /// Track key events.
        /// </summary>
        private void CheckAnyKey()
        {
            // A touch counts on every frame a finger is down, so during a touch AnyKeyDown is
            // raised and the time is refreshed each frame. A key press counts only on the frame it
            // goes down.
            if (UnityEngine.Input.anyKeyDown || UnityEngine.Input.touchCount > 0)
            {
                LastUserActivity = DateTime.UtcNow;
                Current?.AnyKeyDown();
                m_AnyKeyDown = true;
            }
            else
            {
                // m_AnyKeyDown pairs the calls: AnyKeyUp is raised once, and only after a down,
                // when no key is held and no finger touches.
                if (m_AnyKeyDown && !UnityEngine.Input.anyKey && UnityEngine.Input.touchCount == 0)
                {
                    Current?.AnyKeyUp();
                    m_AnyKeyDown = false;
                }
            }
        }
    }
}
