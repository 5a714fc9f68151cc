/*
 * A component that holds only a title and a multi-line message, set in the Inspector.
 */
using UnityEngine;

namespace Framework.Editor
{
	public class Comment : MonoBehaviour 
	{
		public string Title;
		[Multiline]
		public string Message;
	}
}
