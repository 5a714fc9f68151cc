/*
 * Exposes a single Text reference that a reward row writes its content into.
 */
using UnityEngine;
using UnityEngine.UI;

public class RewardTransactionItem : MonoBehaviour {

	public Text label;

}
