/*
 * Holds BuildConfig entries in a list that starts empty rather than null.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;


public class WhileLabelConfigs
{
	
	public List<BuildConfig> configs = new List<BuildConfig>();

}
