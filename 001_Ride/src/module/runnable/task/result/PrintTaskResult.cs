/*
 * Holds only whether a print task succeeded, in one public field.
 */
namespace Ride.module.runnable.task.result
{
    public class PrintTaskResult
    {
        public bool Succeed;
    }
}
