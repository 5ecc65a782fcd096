/*
 * Runs a unit of work off the UI thread and reports its outcome as a TaskResult. Subclasses
 * implement Go. Exec calls Go and turns any thrown exception into a failed result that carries a
 * code and a message. ExecAsync wraps Exec in a Task whose continuation marks the task complete,
 * logs through OnFinish, passes the result to the done callback (on the WPF dispatcher by default)
 * and finally runs FinalAction. Helpers such as Error and CheckResult stop Go by throwing
 * TaskException, which Exec then reports.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Ride.module.runnable.task.result;
using Ride.net.Result;
using Ride.util;

namespace Ride.module.runnable.task;

public abstract class BaseTask<R> : StackTask
{
    private Action<TaskResult<R>> mDoneAction;
    private Task<TaskResult<R>> mTask;
    private bool mIsComplete;
    /// <summary>
    /// When true, the done callback is sent to the UI dispatcher; when false, it runs directly on
    /// the continuation's thread.
    /// </summary>
    protected bool mCallBackRunOnUIThread = true;
    /// <summary>
    /// Runs after every completion, even when OnFinish or the done callback throws, because it sits
    /// in the continuation's finally block; RunOnStack stores the next stacked action here.
    /// </summary>
    public Action FinalAction;

    protected BaseTask(Action<TaskResult<R>> action)
    {
        mDoneAction = action;
    }

    /// <summary>
    /// Only this constructor assigns ID; the constructor that takes a callback leaves ID null.
    /// </summary>
    protected BaseTask()
    {
        // Seeding Random from a new Guid hash gives tasks created in the same instant different
        // seeds, so their suffixes differ.
        Random ro = new Random(Guid.NewGuid().GetHashCode());
        // The ID is the type name, then the DateUtils timestamp, then a random number from 1000 to
        // 9998, for example "LoginTask" followed by the timestamp and "4821".
        ID = GetType().Name + DateUtils.getTimeStamp() + ro.Next(1000, 9999).ToString("D4");
    }

    protected abstract R Go();

    public BaseTask<R> SetDoneAction(Action<TaskResult<R>> action)
    {
        mDoneAction = action;
        return this;
    }

    public void ExecAsync()
    {
        // The continuation is attached before Start, so it cannot miss completion; because Exec
        // catches exceptions from Go, res.Result normally holds a result instead of rethrowing.
        mTask = new Task<TaskResult<R>>(Exec);
        mTask.ContinueWith(res =>
        {
            try
            {
                // Set before OnFinish and the callback run, so IsDone already reads true inside
                // the done callback.
                mIsComplete = true;
                OnFinish(res.Result);
                // Dispatcher.Invoke waits until the callback has finished on the UI thread, so
                // FinalAction below starts only after the callback returns.
                if (mCallBackRunOnUIThread)
                {
                    if (mDoneAction is not null)

                        RunOnUIThread(() => { mDoneAction(res.Result); });
                }
                else
                {
                    mDoneAction?.Invoke(res.Result);
                }
            }
            catch (Exception ex)
            {
            }
            finally
            {
                FinalAction?.Invoke();
            }
        });
        mTask.Start();
    }

    protected virtual void OnException(Exception ex)
    {
    }

    /// <summary>
    /// Synchronous entry point, also used to run a subtask inline, as LoginTask does. On success,
    /// setting IsSucceed writes ErrCode "0". A TaskException keeps its own ErrorCode, and any other
    /// exception gets "1". OnException runs first in both failure cases.
    /// </summary>
    public TaskResult<R> Exec()
    {
        TaskResult<R> result = new TaskResult<R>();

        try
        {
            result.Data = Go();
            result.IsSucceed = true;
            return result;
        }
        catch (TaskException ex)
        {
            OnException(ex);
            result.ErrCode = ex.ErrorCode;
            result.ErrMsg = ex.Message;
            result.Exception = ex;
            OpDetailUtils.Get().put("任务事件", GetType().Name + "任务失败：" + ex.Message);
            LogHelper.Warn("TaskExecTaskException", ex);
        }
        catch (Exception ex)
        {
            OnException(ex);
            result.ErrCode = "1";
            result.ErrMsg = ex.Message;
            result.Exception = ex;
            LogHelper.Warn("TaskExecException", ex);
            OpDetailUtils.Get().put("任务事件", GetType().Name + "任务异常：" + ex.Message);
        }

        return result;
    }


    /// <summary>
    /// Serializes the whole result with Json.NET, including Data and any Exception; results that
    /// did not succeed go to Logger.Error instead of Logger.Log.
    /// </summary>
    protected virtual void OnFinish(TaskResult<R> result)
    {
        string text = "Task finish >>>> " + GetType() + ":\r\n\t\t" + JsonConvert.SerializeObject(result);
        if (result.IsSucceed)
        {
            Logger.Log(text);
        }
        else
        {
            Logger.Error(text);
        }
    }

    protected bool IsEmpty(string str)
    {
        return string.IsNullOrEmpty(str);
    }

    /// <summary>
    /// Always throws, so Go stops at the call; Exec then copies the code into ErrCode, and
    /// IsSucceed is true only when that code is "0".
    /// </summary>
    protected void Error(string errMsg, string code = "1")
    {
        throw new TaskException(errMsg, code);
    }

    protected ParamsMap Map()
    {
        return new ParamsMap();
    }

    protected ParamsMap Map(string key, string value)
    {
        return new ParamsMap().Put(key, value);
    }

    protected void CheckResult(BaseResult result)
    {
        // Error throws, so a null result never reaches the IsSucceed check on the next line.
        if (result is null) Error("网络不给力");
        if (!result.IsSucceed()) Error(result.getErrMsg());
    }

    protected void CheckResult<TD>(TaskResult<TD> result)
    {
        if (!result.IsSucceed) Error(result.ErrMsg);
    }

    /// <summary>
    /// The long overload truncates the value to int before passing it to Thread.Sleep.
    /// </summary>
    protected void Sleep(long time)
    {
        Thread.Sleep((int) time);
    }

    protected void Sleep(int time)
    {
        Thread.Sleep(time);
    }

    public bool IsDone()
    {
        return mIsComplete;
    }

    /// <summary>
    /// Dispatcher.Invoke is synchronous: the calling thread waits until the action has run on the
    /// UI thread.
    /// </summary>
    protected void RunOnUIThread(Action action)
    {
        System.Windows.Application.Current.Dispatcher.Invoke(action);
    }


    /// <summary>
    /// Keeps onNextAction as FinalAction, so the next task on the stack starts only after this one
    /// has finished and delivered its callback.
    /// </summary>
    public virtual void RunOnStack(Action onNextAction)
    {
        FinalAction = onNextAction;
        ExecAsync();
    }

    public string ID { get; set; }

    public void OnDiscard()
    {
    }
}
