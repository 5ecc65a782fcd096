/*
 * Starts BaseTask instances asynchronously through a lazily created singleton, and runs StackTask
 * items one at a time per named queue. It also offers static timer helpers for UI-thread dispatch,
 * delayed calls, countdowns and debounced actions. Add2Stack appends to a queue's list and starts
 * the queue only when the new task is its sole entry. CheckAndRunStack then runs the head, and
 * each finished head removes itself and starts the next. Per-queue lists and limits live in
 * instance maps keyed by tag, and debounced timers live in a static map keyed by tag.
 */
using Ride.module.runnable.task;
using Ride.module.runnable.task.result;
using Ride.util;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using Timer = System.Timers.Timer;

namespace Ride.module.runnable
{
    /// <summary>
    /// 任务管理器
    /// </summary>
    public class TaskManager
    {
        /// <summary>
        /// The constructor is private, so instances come only from Get. It also sets the thread
        /// pool limits to 200 worker threads and 50 completion-port threads.
        /// </summary>
        private TaskManager()
        {
            mMapTaskStack = new Map<string, List<StackTask>>();
            mMapMaxNum = new Map<string, int>();
            ThreadPool.SetMaxThreads(200, 50);
        }

        private static TaskManager sInstance;

        public static TaskManager Get()
        {
            // The instance is built on the first call and reused on later calls.
            return sInstance ?? (sInstance = new TaskManager());
        }

        /// <summary>
        /// 异步执行任务
        /// </summary>
        public void Enqueue<T>(BaseTask<T> task)
        {
            task.ExecAsync();
        }

        /// <summary>
        /// 异步执行任务
        /// </summary>
        public void Enqueue<T>(BaseTask<T> task, Action<TaskResult<T>> action)
        {
            // The done action is attached before the task starts, so it is in place when the task
            // completes.
            task.SetDoneAction(action);
            task.ExecAsync();
        }

        private const string DEF_QUEUE_TAG = "DEF_QUEUE_TAG";

        private Map<string, List<StackTask>> mMapTaskStack;
        private Map<string, int> mMapMaxNum;

        /// <summary>
        /// Queues a task under a tag and trims the list once it grows past maxCount. Half the list
        /// is dropped starting at index 1, which keeps the head and the newest tasks. With maxCount
        /// 50, the 51st add gives 51 entries, discardCount is 25, and 26 remain: the head plus the
        /// newest 25.
        /// </summary>
        public void Add2Stack(StackTask task, string queueTag = DEF_QUEUE_TAG, int maxCount = 50)
        {
            lock (queueTag)
            {
                var mapTaskStack = mMapTaskStack;
                if (!mapTaskStack.ContainsKey(queueTag))
                    mapTaskStack.Put(queueTag, new List<StackTask>(), KeyAlreadyExistAction.REPLACE);

                // The limit stored for the tag is replaced by each call's maxCount.
                mMapMaxNum.Put(queueTag, maxCount, KeyAlreadyExistAction.REPLACE);

                var taskStack = mapTaskStack.Get(queueTag);
                taskStack.Add(task);
                if (taskStack.Count > maxCount)
                {
                    var discardCount = taskStack.Count / 2;
                    for (int i = 0; i < discardCount; i++)
                    {
                        // Each dropped task gets OnDiscard before it is removed. Index 1 is reused
                        // on every pass because each removal shifts the next entry into that slot.
                        taskStack[1]?.OnDiscard();
                        taskStack.RemoveAt(1);
                    }
                }

                // A task starts the chain only if it found the list empty. Later additions wait,
                // because the running head's completion callback starts the next one.
                if (taskStack.Count == 1 && taskStack[0] == task)
                {
                    CheckAndRunStack(queueTag);
                }
            }
        }

        /// <summary>
        /// Drops the whole list for the tag. A head task that is already running still calls back
        /// and removes itself from the old list, but CheckAndRunStack then finds no list and stops.
        /// </summary>
        public void RemoveStack(string queueTag = DEF_QUEUE_TAG)
        {
            lock (queueTag)
            {
                var mapTaskStack = mMapTaskStack;
                if (!mapTaskStack.ContainsKey(queueTag)) return;
                mMapTaskStack.Remove(queueTag);
            }
        }

        /// <summary>
        /// Runs the head task without removing it, so it stays at index 0 while it runs. Its
        /// completion delegate removes it and recurses to start the new head. A missing or empty
        /// list ends the chain.
        /// </summary>
        private void CheckAndRunStack(string queueTag = DEF_QUEUE_TAG)
        {
            lock (queueTag)
            {
                var mapTaskStack = mMapTaskStack;
                if (!mapTaskStack.ContainsKey(queueTag)) return;

                var queue = mapTaskStack.Get(queueTag);
                if (queue.Count <= 0) return;

                var stackTask = queue[0];
                stackTask?.RunOnStack(delegate
                {
                    queue.Remove(stackTask);
                    CheckAndRunStack(queueTag);
                });
            }
        }

        /// <summary>
        /// 在UI线程执行
        /// </summary>
        /// <param name="action"></param>
        public static void RunOnUiThread(Action action)
        {
            // Dispatcher.Invoke blocks the caller until the action has run on the application's
            // dispatcher thread.
            Application.Current.Dispatcher.Invoke(action);
        }

        /// <summary>
        /// 延时在UI线程执行
        /// </summary>
        /// <param name="action"></param>
        /// <param name="delay">延时毫秒</param>
        public static void PostDelay(Action action, int delay = 50, bool runOnUiThread = true)
        {
            // Each call creates its own timer. Stopping the timer in its first Elapsed makes the
            // action run once, after delay milliseconds.
            var timer = new Timer(delay);
            timer.Elapsed += delegate
            {
                timer.Stop();
                if (runOnUiThread)
                {
                    RunOnUiThread(action);
                }
                else
                {
                    action.Invoke();
                }
            };
            timer.Start();
        }

        /// <summary>
        /// 倒计时
        /// </summary>
        /// <param name="actionEverTime"></param>
        /// <param name="count"></param>
        /// <param name="step"></param>
        /// <param name="delaySecond"></param>
        public static void Countdown(Func<int, bool> actionEverTime, int count, int step = 1,
            int delaySecond = 1)
        {
            // Every delaySecond seconds, count drops by step and the callback receives the new
            // value. The timer stops when the callback returns true, when there is no callback, or
            // once count is zero or less. With count 3 and step 1, the callback gets 2, 1 and 0,
            // and the timer stops after 0. Callbacks run on timer threads, not the UI thread.
            var timer = new Timer(delaySecond * 1000);
            timer.Elapsed += delegate
            {
                count -= step;
                if ((actionEverTime?.Invoke(count) ?? true) || count <= 0) timer.Stop();
            };
            timer.Start();
        }

        /// <summary>
        /// Holds the pending timer for each CoverTask tag. An entry leaves the map when its timer
        /// fires or is replaced.
        /// </summary>
        static Map<string, Timer> mMapTimer = new Map<string, Timer>();

        /// <summary>
        /// 覆盖此标志的任务
        /// </summary>
        /// <param name="action"></param>
        /// <param name="interval"></param>
        public static void CoverTask(Action action, int interval, string queueTag)
        {
            // Restarts the wait for a tag: any pending timer for that tag is closed and removed
            // first. As a result, only the last call made within interval milliseconds runs its
            // action, once. RemoveTimerTask takes the same lock, and Monitor locks are re-entrant,
            // so the nested call does not block.
            lock ("lock")
            {
                if (mMapTimer.ContainsKey(queueTag)) RemoveTimerTask(queueTag);
                if (!mMapTimer.ContainsKey(queueTag))
                    mMapTimer.Put(queueTag, new Timer(interval), KeyAlreadyExistAction.REPLACE);
                var timer = mMapTimer.Get(queueTag);
                timer.Elapsed += delegate
                {
                    // The entry is removed before the action is invoked, so the action can call
                    // CoverTask with the same tag and schedule a fresh timer.
                    RemoveTimerTask(queueTag);
                    action?.Invoke();
                };
                timer.Start();
            }
        }

        /// <summary>
        /// Callers reach this only after checking ContainsKey, or from the timer's own Elapsed
        /// handler while its entry is still present.
        /// </summary>
        private static void RemoveTimerTask(string queueTag)
        {
            lock ("lock")
            {
                var timer = mMapTimer.Get(queueTag);
                mMapTimer.Remove(queueTag);
                timer.Close();
                timer.Stop();
            }
        }
    }
}
