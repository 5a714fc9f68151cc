/*
 * A component that holds only one multi-line message, set in the Inspector.
 */
using UnityEngine;

namespace Framework.Editor
{
	public class Note : MonoBehaviour {
		[Multiline]
		public string Message;
	}
}
