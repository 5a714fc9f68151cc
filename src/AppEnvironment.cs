/*
 * Static helpers report device and app identity. The main one is a cached user-agent string built
 * from fixed platform, version, environment and language values plus the app ID from the loaded
 * system config.
 */
using UnityEngine;

public class AppEnvironment : MonoBehaviour {

	static string userAgent;
	public static string UserAgent {
		get {
			// The string is built once on first read and then cached. The config that supplies
			// AppID must be loaded before the first access, and later config changes never reach
			// it.
			if (string.IsNullOrEmpty (userAgent)) {
				CreateUserAgent ();
			}
			return userAgent;
		}
	}


	static void CreateUserAgent () {
		string platform = "android";
		string deviceType = DeviceModel;
		string appVersion = "2.1.2.480";
		string environment = "int";
		string language = "en";

		userAgent = platform + ";" 
			+ deviceType + ";"
			+ appVersion + ";"
			+ environment + ";"
			+ language + ";"
			+ AppID;
	}

	public static string GetDeviceID {
		get {
			return SystemInfo.deviceUniqueIdentifier;
		}
	}

	public static string DeviceSystemName {
		get {
			return "Android";
		}
	}

	public static string DeviceModel {
		get {
			return "Android";
		}
	}

	public static string InstallID {
		get {
			return SystemInfo.deviceUniqueIdentifier;
        }
    }

	public static string DeviceName {
		get {
			return SystemInfo.deviceName;
		}
	}

	public static string AppID {
		get {
			return SystemConfigHolder.config.buildConfig.appID;
        }
    }
}
