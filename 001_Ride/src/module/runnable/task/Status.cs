/*
 * Three task states declared as PRE, DOWNLOADING, COMPLETED, which take the values 0, 1 and 2.
 */
namespace Ride.module.runnable.task
{
    public enum Status
    {
        PRE,
        DOWNLOADING,
        COMPLETED
    }
}
