/*
 * Declares only a public parameterless constructor with an empty body.
 */
namespace Ride.module.eventbus
{
    public class EventSubscriber
    {
        public EventSubscriber()
        {
            
        }
    }
}
