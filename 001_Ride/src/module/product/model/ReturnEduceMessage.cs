namespace Ride.module.product.model
{
    /// <summary>
    /// Reply to exporting the AI scale learning data. status 0 means success, and file is then
    /// the path of the export.
    /// </summary>
    public class ReturnEduceMessage
    {
        public int status { get; set; }
        public string message { get; set; }
        public string file { get; set; }
    }
}
