/*
 * Plain data holders for the dispatcher: one pairs a callback with optional success and fail
 * callbacks, and the other pairs a Task with the same two callbacks.
 */
using System;
using System.Threading.Tasks;

namespace EldaRix.Domain
{
    public class SyncRun
    {
        /// <summary>
        /// Runs on the main thread when the dispatcher drains its queue; if it throws, FailAction
        /// runs instead of SuccessAction.
        /// </summary>
        public Action Action;
        public Action SuccessAction;
        public Action FailAction;

        public SyncRun(Action action, Action successAction = null, Action failAction = null)
        {
            Action = action;
            SuccessAction = successAction;
            FailAction = failAction;
        }
    }

    public class TaskRun
    {
        /// <summary>
        /// Only polled for its state each frame; the dispatcher never starts or awaits it.
        /// </summary>
        public Task Task;
        public Action SuccessAction;
        public Action FailAction;

        public TaskRun(Task task, Action successAction = null, Action failAction = null)
        {
            Task = task;
            SuccessAction = successAction;
            FailAction = failAction;
        }
    }
}
