/*
 * Polls an IC card reader on a background task and passes each card id it reads to the registered
 * watchers. ICReaderManager is a lazily created single instance holding the reader, the watcher
 * list and one LoopReadTask. OpenIfNotRunning starts the loop, and the task returns after the
 * first non-empty id. LoopReadAction then beeps, notifies every watcher and, after a 3000 delay,
 * restarts the loop if any watcher remains. Removing the last watcher clears the task's Active
 * flag, so the loop stops at its next check.
 */
using System;
using System.Collections.Generic;
using log4net.Util;
using Newtonsoft.Json;
using Ride.module.runnable;
using Ride.module.runnable.task;
using Ride.module.runnable.task.result;
using Ride.util;

namespace Ride.hardware.reader {
    public class ICReaderManager{
        private List<ReaderWatcher> mListWatcher;
        private static ICReaderManager mInstance;
        private readonly ICReader mReader;
        private LoopReadTask mLoopTask;

        public static ICReaderManager Get() {
            return mInstance ?? (mInstance = new ICReaderManager());
        }

        private ICReaderManager() {
            mReader = new ICReader();
            mListWatcher = new List<ReaderWatcher>();
        }

        public void OpenIfNotRunning() {
            // The task is created once, with its done action wired before the first start. Later
            // calls start it again only while Active is false.
            if (mLoopTask == null) {
                mLoopTask = new LoopReadTask(mReader);
                mLoopTask.SetDoneAction(LoopReadAction);
            }
            if (!mLoopTask.Active) {
                mLoopTask.StartLoopRead();
            }
        }

        private  void LoopReadAction(TaskResult<string> result) {
            lock (this) {
                var isSucceed = result.IsSucceed;
                var data = result.Data;
                var errMsg = result.ErrMsg;
                // This runs when a Go pass finishes. Results with null or empty data, including
                // failed ones without data, are dropped with no beep, no notification and no
                // restart.
                if (string.IsNullOrEmpty(data)) {
                    return;
                }
                mReader.Beep();
                // Watchers are called inside the lock, so RegisterWatcher and UnRegisterWatcher
                // wait until every callback has returned.
                foreach (var watcher in mListWatcher) {
                    if (isSucceed) {
                        watcher.OnReadSuc(data);
                    } else {
                        watcher.OnReadFail(errMsg);
                    }
                }
                // 读卡成功 ， 读取下一张
                TaskManager.PostDelay(() => {
                    // The watcher list is checked again when the delay ends, so a reader left with
                    // no watchers is not polled.
                    if (mListWatcher.Count > 0) {
                        mLoopTask.StartLoopRead();
                    }
                }, 3000, true);
            }
        }

        public void RegisterWatcher(ReaderWatcher watcher) {
            lock (this) {
                // A watcher already in the list is not added again, so each one is notified once
                // per read.
                if (!mListWatcher.Contains(watcher)) {
                    mListWatcher.Add(watcher);
                }     
            }
        }
        public void UnRegisterWatcher(ReaderWatcher watcher) {
            lock (this) {
                if (mListWatcher.Contains(watcher)) {
                    mListWatcher.Remove(watcher);
                }
                if (mListWatcher.Count == 0) {
                    // Gone only clears Active. Go sees the change at its next loop check and
                    // returns null.
                    mLoopTask?.Gone(); //这里只是标记一下, 当前的任务读取完就结束了
                }
            }
        
        }
    }

    public class LoopReadTask : BaseTask<string> {
        public bool IsPause;  // 是否可以暂停
        public bool Active = false; // 是否处于任务执行中
        private readonly ICReader mReader;
        
        public LoopReadTask(ICReader mReader) {
            this.mReader = mReader;
        }
        
        // 线程不安全, 只能唤起一个, 不要被同时唤起
        public void StartLoopRead() {
            ExecAsync();
        }

        /// <summary>
        /// The loop runs until a non-empty card id is read or Active is cleared. A successful read
        /// returns without resetting Active, so OpenIfNotRunning does not start a second loop while
        /// the delayed restart is pending.
        /// </summary>
        protected override string Go() {
            var device = mReader;
            this.Active = true;
            while (this.Active) {
                // 是否暂停
                if (IsPause) {
                    // While paused, the loop checks again every 2000 without touching the reader.
                    Sleep(2000);
                    continue;
                }
                try {
                    // 初始化
                    var isInit = device.Init();
                    if (!isInit) {
                        Sleep(2000);
                        Logger.Error("初始化读卡器失败");
                        continue;
                    }
                    var cardId = device.ReadCardId();
                    // An empty id makes the loop try again at once, with no sleep.
                    if (!string.IsNullOrEmpty(cardId)) {
                        return cardId;
                    }
                } catch (Exception e) {
                    //捕获异常防止线程退出
                    Console.WriteLine(e);
                    Logger.Error("读卡失败：" + e.Message);
                    // Exceptions are logged and followed by a 1000 wait, so the loop keeps
                    // running.
                    Sleep(1000);
                }
            }
            // This is reached only after Active has been cleared, and the null data it returns
            // makes LoopReadAction ignore the result.
            this.Active = false;
            return null;
        }

        public void Gone() {
            this.Active = false;
        }

    }
    
}
