/*
 * Declares a three-step task contract: Preload, Start and Stop.
 */
namespace Ride.abcp.task
{
    public interface AbcpTask
    {
        void Preload();
        void Start();
        void Stop();

    }
}
