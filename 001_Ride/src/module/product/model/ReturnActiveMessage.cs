namespace Ride.module.product.model
{
    /// <summary>
    /// Reply read from the AI scale plugin socket after activation.
    /// </summary>
    public class ReturnActiveMessage
    {
    }
}
