/*
 * Stretches the RectTransform to its parent, resets its position and scale once, then removes
 * itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIFixInstansiation : MonoBehaviour
{
	void Start()
	{
		RectTransform rt = GetComponent<RectTransform>();
		if (rt)
		{
			rt.offsetMin = Vector2.zero;
			rt.offsetMax = Vector2.zero;
			rt.localPosition = Vector3.zero;
			rt.localScale = Vector3.one;
		}
		Destroy(this);
	}
}
