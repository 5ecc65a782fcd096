/*
 * Wraps a plain action as a task for callers that need no return value. Go always returns false,
 * so success must be read from IsSucceed, and the empty OnFinish skips the result log.
 * SimpleTaskWithID passes the task's own ID into its action; that ID is set by the base
 * constructor.
 */
using System;
using Ride.util;

namespace Ride.module.runnable.task.result
{
    //通用点不需要返回值的任务
    public class SimpleTask : BaseTask<bool>
    {
        public SimpleTask(Action action)
        {
            this.action = action;
        }

        public Action action { get; set; }

        protected override bool Go()
        {
            action?.Invoke();
            return false;
        }

        protected override void OnFinish(TaskResult<bool> result)
        {
        }
    }

    //通用点不需要返回值的任务
    public class SimpleTaskWithID : BaseTask<bool>
    {
        public SimpleTaskWithID(Action<string> action)
        {
            this.action = action;
        }

        public Action<string> action { get; set; }

        protected override bool Go()
        {
            action?.Invoke(ID);
            return false;
        }

        protected override void OnFinish(TaskResult<bool> result)
        {
        }
    }
}
