/*
 * A static registry maps string ids to pools and is shared by the whole process. Pool.Init writes
 * to it, and GetPool reads from it and casts the result to the caller's pool type.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Framework.Pool
{
    public class PoolLookUp
    {
        /// <summary>
        /// Static, so every pool stays registered for the whole run until another pool replaces it
        /// under the same id.
        /// </summary>
        static Dictionary<string, IPool> m_pool = new Dictionary<string, IPool>();

        public static T GetPool<T>(string id) where T : IPool 
        { 
            // An unknown id throws instead of returning null; if the stored pool is not a T, the
            // cast below throws InvalidCastException.
            if (!m_pool.ContainsKey(id))
            {
                throw new System.Exception("Pool with id not found: " + id);
            }
            return (T)m_pool[id];
        }

        public static void SetPool(string id, IPool pool)
        {
            Debug.Log("PoolLookUp: set "+id);
            // Adding under an existing id would throw, so that case overwrites the stored pool
            // instead.
            if (!m_pool.ContainsKey(id))
            {
                m_pool.Add(id, pool);
            }
            else
            {
                m_pool[id] = pool;
            }
        }
    }
}
