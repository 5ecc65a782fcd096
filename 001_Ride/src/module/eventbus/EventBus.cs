/*
 * Holds only a private constructor and an unset static instance field.
 */
namespace Ride.module.eventbus
{
    public class EventBus
    {
        private EventBus()
        {
        }

        private static EventBus sInstance;
    }
}
