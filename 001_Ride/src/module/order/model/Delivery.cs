/*
 * Declares an empty type with no fields, properties or methods.
 */
namespace Ride.module.order.model
{
    public class Delivery
    {
    }
}
