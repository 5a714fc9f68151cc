/*
 * Lets background code queue work for Unity's main thread. Add queues SyncRun callbacks and
 * AddTask queues TaskRun wrappers, and each frame Update drains both on the main thread. Locks on
 * the two lists keep adds from other threads apart from the drain. Awake sets the static Instance,
 * and any later copy destroys its own GameObject.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Threading.Tasks;
using EldaRix.Domain;

namespace EldaRix.Helpers
{
    public class Dispatcher : MonoBehaviour
    {
        /// <summary>
        /// Stays null until the first Dispatcher's Awake has run, so Instance cannot be used before
        /// then.
        /// </summary>
        private static Dispatcher instance;

        List<SyncRun> pending = new List<SyncRun>();
        List<TaskRun> tasks = new List<TaskRun>();

        public static Dispatcher Instance
            => instance;

        public void Add(SyncRun fn)
        {
            try
            {
                lock(pending)
                {
                    pending.Add(fn);
                }
            }
            catch (Exception e)
            {
                Debug.Log("Exception: " + e);
            }
        }

        public void AddTask(TaskRun task)
        {
            try
            {
                lock (tasks)
                {
                    tasks.Add(task);
                }
            }
            catch (Exception e)
            {
                Debug.Log("Exception:" + e);
            }
        }

        void InvokePending()
        {
            lock(pending)
            {
                var count = pending.Count;
                // Walks backwards, so the most recently queued callback runs first.
                for (var i = count - 1; i >= 0; i--)
                {
                    var action = pending[i].Action;
                    try
                    {
                        action.Invoke();
                        // The success callback runs only if Action finished without throwing.
                        pending[i].SuccessAction?.Invoke();
                    }
                    catch (Exception ex)
                    {
                        pending[i].FailAction?.Invoke();

                        pending.RemoveAt(i);
                        count--;
                        Debug.LogWarning("SyncRun Error:" + ex.Message);
                    }
                }
                // The callbacks run here are removed whether each failed or succeeded, so every
                // queued SyncRun runs once; one queued while they ran waits for the next frame.
                pending.RemoveRange(0, count);
            }
        }

        void InvokeTask()
        {
            lock (tasks)
            {
                for (var i = tasks.Count - 1; i >= 0; i--)
                {
                    var taskRun = tasks[i];
                    try
                    {
                        // Faulted and canceled are checked first because Task.IsCompleted is also
                        // true for those states; tasks that are still running stay in the list and
                        // are checked again next frame.
                        if (taskRun.Task.IsFaulted || taskRun.Task.IsCanceled)
                        {
                            taskRun.FailAction?.Invoke();
                            tasks.RemoveAt(i);
                        }
                        else if (taskRun.Task.IsCompleted)
                        {
                            taskRun.SuccessAction?.Invoke();
                            tasks.RemoveAt(i);
                        }
                    }
                    catch (Exception)
                    {
                        taskRun.FailAction?.Invoke();
                        tasks.RemoveAt(i);
                    }
                }
            }
        }

        void Awake()
        {
            // Keeps the first Dispatcher as the single instance.
            if (instance != null && instance != this)
            {
                Destroy(gameObject);
            }
            else
            {
                instance = this;
            }
        }

        void Update()
        {
            InvokePending();
            InvokeTask();
        }
    }
}
