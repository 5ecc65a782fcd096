/*
 * A plain holder for a ticket's title and content text, with no behavior.
 */
namespace Ride.hardware.printer.model
{
    public class Ticket
    {
        public string title;
        public string content;

        public Ticket()
        {
        }
    }
}
