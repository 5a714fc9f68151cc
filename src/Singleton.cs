/*
 * Generic MonoBehaviour base that finds and caches the scene's object of type T on first access,
 * searching again whenever the cache is null or destroyed.
 */
using UnityEngine;

/// <summary>
/// Inherit from this base class to create a singleton.
/// e.g. public class MyClassName : Singleton<MyClassName> {}
/// </summary>
public class Singleton<T> : MonoBehaviour where T : Object
{
	protected static T m_Instance;

	/// <summary>
	///     Access singleton instance through this propriety.
	/// </summary>
	public static T Instance
	{
		get
		{
			if (m_Instance == null)
			{
				m_Instance = FindObjectOfType(typeof(T)) as T;
			}

			if (m_Instance == null)
			{
				// Logs on every access while none exists; hasInstance checks without this warning.
				Debug.LogWarning(string.Format("No Singleton of type {0} found in scene", typeof(T).Name));
			}

			return m_Instance;
		}
	}

	public static bool hasInstance
	{
		get
		{
			if (m_Instance == null)
			{
				m_Instance = FindObjectOfType(typeof(T)) as T;
			}

			return m_Instance != null;
		}
	}
}
