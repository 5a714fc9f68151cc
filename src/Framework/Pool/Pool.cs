/*
 * Clones a prefab under this component's transform and tracks each clone by an integer id, keeping
 * free ids in an available list and handed-out ids in an owner map. Init registers the pool by
 * name in PoolLookUp so other code can find it, and Allocate must run before Get can return
 * anything. Get and GetWithPredicate move ids from the available list to the owner map, while
 * Release and ReleaseAll move them back. Reset first notifies every owner through OnReset and then
 * releases everything. Items are never destroyed; only their names and the bookkeeping change.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;

namespace Framework.Pool
{
    public class Pool<S,T> : MonoBehaviour, IPool where T : MonoBehaviour 
    {
        public bool LogPool;

        private string m_identifier;
        /// <summary>
        /// Starts at -1 and is pre-incremented, so the first allocated item gets id 0 and ids keep
        /// rising across repeated Allocate calls.
        /// </summary>
        private int m_id_counter = -1;
        private Dictionary<int, T> m_items = new();
        private Dictionary<int, IPoolHandle> m_owners = new();
        /// <summary>
        /// Get takes ids from the end, so the most recently added id is handed out first, in stack
        /// order.
        /// </summary>
        private List<int> m_availabe_items = new();

        /// <summary>
        /// Lists every allocated id, whether it is available or owned.
        /// </summary>
        public int[] Items { get => m_items.Select(x => x.Key).ToArray();}

        public void Init(string id)
        {
            m_identifier = id;
            // Registering under an id that is already in use replaces the pool stored there.
            PoolLookUp.SetPool(id, this);
        }

        public void Allocate(int size, MonoBehaviour prefab)
        {
            string message = "";
            for (var i = 0; i < size; i++)
            {
                // Instantiate returns a copy of the prefab's component type, so the cast throws
                // InvalidCastException if that component is not a T.
                T item = (T)Instantiate(prefab,transform);
                int id = (++m_id_counter);
                m_items.Add(id, item);
                m_availabe_items.Add(id);
                item.gameObject.name = "pool-item-[" + id + "]";
                message += item.gameObject.name+"\n";
            }
            Log("Allocated \n"+message);
        }

        public void Reset()
        {
            // Owners are notified before ReleaseAll clears the owner map; in the other order there
            // would be nobody left to notify.
            foreach(var kvp in m_owners)
            {
                kvp.Value.OnReset();
            }
            ReleaseAll();
        }

        public void Release(int id)
        {
            // GetItem throws KeyNotFoundException for an id that was never allocated.
            GetItem(id).gameObject.name = "pool-item-"+id;
            // The id goes back to the end of the available list, so the next Get hands it out
            // again first.
            if (!m_availabe_items.Contains(id))
            {
                m_availabe_items.Add(id);
            }
            if (m_owners.ContainsKey(id))
            {
                m_owners.Remove(id);
            }
            Log("Released item-[" + id + "]");
        }

        public void ReleaseAll()
        {
            // Rebuilds the list from all allocated ids instead of appending, so ids that were
            // already available are not listed twice.
            m_availabe_items = new List<int>(m_items.Keys);
            m_owners.Clear(); 
            m_availabe_items.ForEach(id => GetItem(id).gameObject.name = "pool-item-" + id);
            Log("released All");
        }

        public int GetItemId(T item)
        {
            if (!m_items.ContainsValue(item))
            {
                return -1;
            }
            // Linear scan over all items; -1 cannot be confused with a real id because ids start
            // at 0.
            return m_items.Where(x => x.Value == item).Select(y => y.Key).First();
        }

        public int GetItemIdWithOwner(IPoolHandle handle)
        {
            if (!m_owners.ContainsValue(handle))
            {
                return -1;
            }
            // A handle that owns several items gets only one of their ids.
            return m_owners.Where(x => x.Value == handle).Select(y => y.Key).First();
        }

        public bool IsAvailable(int id)
        {
            return m_availabe_items.Contains(id);
        }

        public IPoolHandle GetOwner(int id)
        {
            try
            {
                // A missing key throws KeyNotFoundException, which is caught and logged, so
                // callers get null instead of an exception.
                return m_owners[id];
            }
            catch(Exception)
            {
                Debug.LogError(FormatMessage("ERROR: There is no owner for id: "+id));
            }
            return null;
        }

        /// <summary>
        /// Get an item from the availables.
        /// </summary>
        /// <param name="requester"></param>
        /// <returns></returns>
        public System.Tuple<int, T> Get(IPoolHandle requester)
        {
            int id = -1;

            // When nothing is free, returns id -1 with a null item rather than growing the pool.
            if (m_availabe_items.Count == 0)
            {
                return System.Tuple.Create(-1, default(T));
            }

            if (id == -1)
            {
                // For example, after Allocate(3) the list is [0,1,2], so the first Get returns id
                // 2.
                id = m_availabe_items.Last();
                m_availabe_items.Remove(id);
            }
            SetOwner(id, requester);

            return System.Tuple.Create(id, m_items[id]);
        }

        public System.Tuple<int,T> GetWithPredicate(IPoolHandle requester, Func<KeyValuePair<int,T>, bool> predicate)
        {
            int id = -1;


            // The predicate sees id and item pairs in dictionary order; with no match the result
            // is the default pair of key 0 and a null item.
            var item = m_items.FirstOrDefault(predicate);

            // A real match with id 0 still differs from the default pair because its item is not
            // null.
            if (!item.Equals(default(KeyValuePair<int, T>)))
            {
                id = item.Key;
                if (IsAvailable(id))
                {
                    m_availabe_items.Remove(id);
                    SetOwner(id, requester);
                    return System.Tuple.Create(id, m_items[id]); ;
                }
                else
                {
                    // A matched item that is already taken is returned only to the requester that
                    // already owns it.
                    if(requester == GetOwner(id))
                    {
                        return System.Tuple.Create(id, m_items[id]);
                    }
                }
            }
            // If nothing matched, or the match belongs to another owner, any available item is
            // handed out instead.
            return Get(requester);
        }

        public void Log(string message)
        {
            if (LogPool)
            {
                Debug.Log(FormatMessage(message));
            }
        }

        public string FormatMessage(string message)
        {
            return ToString() + ": " + message;
        }

        public override string ToString()
        {
            return "[Pool]-" + m_identifier;
        }

        private void SetOwner(int id, IPoolHandle handle)
        {
            // A second assignment to the same id replaces the earlier owner.
            if (!m_owners.ContainsKey(id))
            {
                m_owners.Add(id, handle);
            }
            else
            {
                m_owners[id] = handle;
            }
            Log("Owner ship set for item: " + id);
        }

        private T GetItem(int id)
        {
            return m_items[id];
        }
    }
}
