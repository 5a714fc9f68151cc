/*
 * Moves a RectTransform's anchored position while keeping its children fixed in world space,
 * either at once or gradually in a coroutine.
 */
using System.Collections;
using UnityEngine;

public class TranslateOnlySelf : MonoBehaviour
{
    public Vector2 Test_Offset = new Vector2(-100, 0);
    public float Test_Rate = 100;
    public float MinDistance = 1;

    [ContextMenu("TestMove")]
    public void Test()
    {
        TranslateTo(Test_Rate, ((RectTransform)transform).anchoredPosition + Test_Offset);
    }

    /// <summary>
    /// Children's world positions are saved before the move and restored after it, so only this
    /// object appears to move.
    /// </summary>
    public void SetLocalPosition(Vector3 pos)
    {
        Vector3[] children_pos = new Vector3[transform.childCount];

        int i = 0;
        foreach (Transform child in transform)
        {
            children_pos[i] = child.position;
            i++;
        }

        ((RectTransform)transform).anchoredPosition = pos;

        i = 0;
        foreach (Transform child in transform)
        {
            child.position = children_pos[i];
            i++;
        }
    }

    public void TranslateTo(float rate, Vector2 pos)
    {
        // Stops any running move so that only one coroutine drives the position.
        StopAllCoroutines();
        StartCoroutine(CRTranslateTo(rate, pos));
    }

    IEnumerator CRTranslateTo(float rate, Vector2 target_pos)
    {
        var current_pos = GetComponent<RectTransform>().anchoredPosition;

        // Steps at most rate times deltaTime per frame; for example, rate 100 at 60 fps moves
        // about 1.67 units. Once within MinDistance, it snaps to the target.
        while ((current_pos - target_pos).magnitude > MinDistance)
        {
            float frameRate = rate * Time.deltaTime;
            current_pos = GetComponent<RectTransform>().anchoredPosition;
            SetLocalPosition(Vector2.MoveTowards(current_pos, target_pos, frameRate));

            yield return null;
        }

        SetLocalPosition(target_pos);
    }



}
