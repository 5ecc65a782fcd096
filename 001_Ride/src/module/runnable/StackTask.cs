/*
 * Task contract: RunOnStack receives the continuation to call next, and OnDiscard handles the task
 * being dropped.
 */
using System;
namespace Ride.module.runnable
{
    public interface StackTask
    {
        void RunOnStack(Action onNextAction);
        void OnDiscard();
    }
}
