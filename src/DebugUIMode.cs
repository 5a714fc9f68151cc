/*
 * Each press of the configured key hides the current child of this object and shows the next one,
 * wrapping back to the first child after the last.
 */
using UnityEngine;
using UnityEngine.Events;

public class DebugUIMode : MonoBehaviour {
	public KeyCode code = KeyCode.Menu;
	private int m_current_mode;

	void Update ()
	{
		if( Input.GetKeyDown(code) ) {
			Next();
		}
	}

	void Next ()
	{
		transform.GetChild( m_current_mode ).gameObject.SetActive( false );
		m_current_mode++;

		int count = transform.childCount;

		// The modulo wraps the index: with three children, index 3 becomes 0.
		m_current_mode %= count;
		transform.GetChild( m_current_mode ).gameObject.SetActive( true );
	}
}
