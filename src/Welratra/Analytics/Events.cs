/*
 * Event name strings that callers pass to the loggers as the event field of each record, plus a
 * nested set of values that name why a clip stopped. All are const, so each value is copied into
 * the code that uses it at build time. Several values repeat: CLIP_SHARED and USER_SHARED are both
 * "shared", CLIP_SKIP matches ClipEndReason.SKIP, and APP_CAME_TO_BACKGROUND matches
 * ClipEndReason.APP_BACKGROUND, so the event string alone cannot tell these apart.
 */
namespace Welratra.Analytics {
    public class Events {
        /// <summary>
        /// Values for why playback of a clip ended. The REMOTE_ entries carry "external" in their
        /// values, so a search by value must use that word rather than the constant name.
        /// </summary>
        public class ClipEndReason {
            public const string ENDED = "ended";
            public const string UNKNOWN = "unknown";
            public const string CLIP_LOAD_ERROR = "clipLoadError";
            public const string SKIP = "skip";
            public const string SKIP_BACK = "skipBack";
            public const string REMOTE_SKIP = "externalSkip";
            public const string REMOTE_SKIP_BACk = "externalSkipBack";
            public const string APP_BACKGROUND = "background";
        }


        /// <summary>
        /// WelratraLoggers logs the install, launch, foreground, background and exit events with
        /// literal strings equal to these values, so editing a value here does not change what it
        /// sends.
        /// </summary>
        public const string APP_INSTALLED = "app_install";
        public const string APP_LAUNCH = "launch";
        public const string APP_EXIT = "exit";

        public const string APP_CAME_TO_FOREGROUND = "foreground";
        public const string APP_CAME_TO_BACKGROUND = "background";

        public const string SETTING_ENTERED = "enterSettings";
        public const string SETTING_ALLOW_MATURE_CONTENT = "allowMatureToggled";

        public const string CHANNEL_SELECTION_ENTERED = "menuEntered";
        public const string CHANNEL_SELECTION_EXITED = "menuExited";

        public const string REPORT_CONCERN_BUG = "userReportBug";
        public const string REPORT_CONCERN_SPAM = "userReportSpam";
        public const string REPORT_CONCERN_OFFENSIVE = "userReportOffensive";
        public const string REPORT_CONCERN_HARASSMENT = "userReportHarassment";
        public const string REPORT_VIDEO_NOT_AVAILABLE = "videoNotAvailable";
        public const string REPORT_CANT_LOAD = "videoCantLoad";

        public const string CLIP_BOOST = "boost";
        public const string CLIP_UNBOOST = "unboost";
        public const string CLIP_PLAY = "play";
        public const string CLIP_PAUSE = "pause";
        public const string CLIP_SCRUB = "scrub";
        public const string CLIP_JUMP_FORWARD = "jumpForward";
        public const string CLIP_JUMP_BACKWARD = "jumpBackward";
        public const string CLIP_SHARED = "shared";
        public const string CLIP_SKIP = "skip";
        public const string CLIP_SKIP_BACK = "skipBack";
        public const string CLIP_RESTART = "clipRestart";
        public const string CLIP_ACTION_TRIGGERED = "clipActionTriggered";
        public const string USER_SHARED = "shared";

        /// <summary>
        /// This matches the default event name that WelratraInternalLoggingService.SendError uses
        /// when no error code is given, but that method writes the literal rather than this
        /// constant.
        /// </summary>
        public const string CLIENT_ERROR = "clientError";

        public const string BRANCHING_PLAY_PUBLISHER = "playPublisher";
        public const string BRANCHING_PLAY_CHANNEL = "playChannel";
        public const string BRANCHING_PLAY_FROM_LINK = "playFromLink";
        public const string BRANCHING_PLAY_TUNED = "tuned";

        public const string SIGN_UP_COMPLETED = "didCompleteSignUp";
        public const string SIGN_UP_SUCCEDED = "registration_success";
        public const string NUX_WELCOME_VIEW = "nux_welcome_view";
        public const string NUX_MOODSTEP_VIEW = "nux_moodStep_view";
        public const string NUX_BOOSTSTEP_VIEW = "nux_boostStep_view";
        public const string NUX_REGISTRATIONSTEP_VIEW = "nux_registrationStep_view";
        public const string REGISTRATION_SKIP = "registration_skip";
        /// <summary>
        /// FCMManager uses NOTIFICATION_OPENED when an opened notification arrives.
        /// </summary>
        public const string SESSION_NEW = "opensession";
        public const string SESSION_EXPIRED = "sessionexpired";
        public const string NOTIFICATION_OPENED = "notificationOpened";

        public const string VIDEO_CLIP_PLAY = "clipPlay";
        public const string VIDEO_CLIP_START = "clipStart";
        public const string VIDEO_CLIP_END = "clipEnd";
    }
}
