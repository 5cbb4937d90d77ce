namespace QuasaRia.Core.Gateway.Models
{
    /// <summary>
    /// API Transfer of the state data
    /// </summary>
    public class ProcessingStateModel
    {
        public string LatestMessage { get; set; }
        public ProcessingState State { get; set; }
    }
}
