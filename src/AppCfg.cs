/// <summary>
/// Plain serializable data classes describing an app's configuration: identity and branding
/// strings, role lists, login switches and per-service settings, nested so one source document
/// fills the whole tree. They hold no logic. Every nested class carries [System.Serializable] so
/// that Unity's serializers can populate each level.
/// </summary>
[System.Serializable]
public class AppCfg
{
    public string id;
    public string name;
    public string logo;
    public int[] editRoles;
    public int[] ingestedClipsEditRoles;
    public Authentication authentication;
    public Services services;
    public LoginSettings loginSettings;

    [System.Serializable]
    public class Authentication
    {
        public bool enableFacebookLogin;
        public bool enableGoogleLogin;
        public int defaultUserRole;
    }

    [System.Serializable]
    public class LoginSettings
    {
        public bool inviteOnly;
        public int userRole;
    }

    [System.Serializable]
    public class Services
    {
        public Amplitude amplitude;
        public Facebook facebook;
        public Google google;
        public BranchIO branchio;

        [System.Serializable]
        public class Amplitude
        {
            /// <summary>
            /// This is an array, so more than one analytics instance can be configured, each with
            /// its own key and name.
            /// </summary>
            public Instance[] instances;
            [System.Serializable]
            public class Instance
            {
                public string apiKey;
                public string instanceName;
            }
        }
        [System.Serializable]

        public class Facebook
        {
            public bool supportsLogin;
            public string appId;
            public string clientToken;
        }
        [System.Serializable]

        public class Google
        {
            public bool supportsLogin;
            public string clientId;
        }
        [System.Serializable]

        public class BranchIO
        {
            public string appShareHost;
        }
    }
}
