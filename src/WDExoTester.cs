/*
 * Waits index seconds, then has the sibling WDExoPlayer prepare and play the first URL in
 * videoURL.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WDExoTester : MonoBehaviour
{
	public string[] videoURL;
	public int index;
	
	IEnumerator Start ()
	{
		yield return new WaitForSeconds(index);
		GetComponent<WDExoPlayer>().Prepare(videoURL[0]);
		GetComponent<WDExoPlayer>().Play();		
	}

	void Update()
	{

	}	
}
