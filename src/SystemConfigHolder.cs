/*
 * Holds one SystemConfig in a static property that Awake fills from the serialized asset.
 */
using Welratra.FontData;
using UnityEngine;

public class SystemConfigHolder : MonoBehaviour
{
	[SerializeField] private SystemConfig m_Config;
	static SystemConfig _config;
	
	public static SystemConfig config
	{
		set
		{
			_config = value;
			
			// Assigning the property writes the loaded fonts into that asset itself; Awake skips
			// this step.
			_config.fontContainer = FontLoader.LoadFont(value.buildConfig.fontLight, value.buildConfig.fontRegular, value.buildConfig.fontBold);
		}
		get
		{
			return _config;
		}
	}

	private void Awake()
	{
		_config = m_Config;
	}
}
