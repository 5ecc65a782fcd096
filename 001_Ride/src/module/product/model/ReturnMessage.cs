namespace Ride.module.product.model
{
    /// <summary>
    /// Reply read from the AI scale plugin socket.
    /// </summary>
    public class ReturnMessage
    {
    }
}
