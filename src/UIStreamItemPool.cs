/*
 * A pool of UIStreamItemView objects registered under POOL_ID and filled with size copies of
 * PrefabItem on Awake. It can also look up a view by the id of the clip it currently holds.
 */
using System;
using UnityEngine;
using Framework.Pool;

public class UIStreamItemPool : Pool<UIStreamItemPool, UIStreamItemView>
{
    public const    string POOL_ID     = "ui-stream-item";
    public          int size            = 3;
    public UIStreamItemView PrefabItem;

    void Awake()
    {
        Init( POOL_ID );
        this.Allocate(size, PrefabItem);
    }

    public Tuple<int, UIStreamItemView> GetWithClip(IPoolHandle handle, string clipID)
    {
        // Matches views whose current clip has the requested id; views without a clip never match.
        return this.GetWithPredicate(handle, (p) => p.Value.Clip != null && p.Value.Clip.id == clipID);
    }
}
