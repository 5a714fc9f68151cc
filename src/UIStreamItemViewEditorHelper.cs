/*
 * An empty component marked to run in edit mode; it has no behaviour of its own.
 */
using UnityEngine;
using Framework.UI;

[ExecuteInEditMode]
public class UIStreamItemViewEditorHelper : MonoBehaviour
{
}
