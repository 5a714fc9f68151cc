/*
 * Serializable record of one build's settings: identity, icons, version, three font names, social
 * keys and deep-link keys. The full constructor fills every field except the three live* deep-link
 * fields, which stay null unless set separately. Log writes all fields to the Unity console but
 * masks the client token, and GetBuildPath supplies a fixed path when none is set.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class BuildConfig
{
	public string buildPath;
	
	public string appName;
	
	public string bundleID;
	public string productName;
	public string appID;
	
	public string appIcon;
	public string tvIcon;
	
	public int version;

	public string fontLight;
	public string fontRegular;
	public string fontBold;

	public string facebookAppID;
	public string facebookClientToken;
	public string facebookDisplayName;
	
	public string liveBranchKey;
	public string liveBranchUri;
	public string liveAppLink;

	

	/// <summary>
	/// Leaves every string null and version at 0; Unity's serializer fills the fields afterwards.
	/// </summary>
	public BuildConfig()
	{
		
	}

	public BuildConfig(string buildPath, string appName, string bundleID, string productName, string appID, string appIcon, string tvIcon, int version, string fontLight, string fontRegular, string fontBold, string facebookAppID, string facebookClientToken, string facebookDisplayName)
	{
		this.buildPath = buildPath;
		this.appName = appName;
		this.bundleID = bundleID;
		this.productName = productName;
		this.appID = appID;
		this.appIcon = appIcon;
		this.tvIcon = tvIcon;
		this.version = version;
		this.fontLight = fontLight;
		this.fontRegular = fontRegular;
		this.fontBold = fontBold;
		this.facebookAppID = facebookAppID;
		this.facebookClientToken = facebookClientToken;
		this.facebookDisplayName = facebookDisplayName;
	}
	
	public void Log()
	{
		// The token prints as *** when set and as nothing when null or empty; null fields
		// concatenate as empty text.
		Debug.Log("Log: " + appName + "\n Build Path: " + buildPath + "\nBundleID: " + bundleID + "\nproductName: " + productName + "\nappID: " + appID + "\nappIcon: " + appIcon + "\ntvIcon: " + tvIcon + "\nversion: " + version + "\nfont: [" + fontLight + ", " + fontRegular + ", " + fontBold + "]" + "\nfacebookAppID: " + facebookAppID + "\nfacebookClientToken: " + (String.IsNullOrEmpty(facebookClientToken) ? "" : "***") + "\nfacebookDisplayName: " + facebookDisplayName + "\nliveBranchKey: " + liveBranchKey + "\nliveBranchUri: " + liveBranchUri + "\nliveAppLink: " + liveAppLink);
	}

	public string GetBuildPath()
	{
		// Null and empty both take the fallback; whitespace-only text counts as set and is
		// returned unchanged.
		if (!String.IsNullOrEmpty(buildPath))
		{
			return buildPath;
		}
		else
		{
			return @"\bin\no-name.apk";
		}
	}
}
