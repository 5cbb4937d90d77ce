namespace QuasaRia.Core.Gateway.Models
{
    /// <summary>
    /// State of a gateway processing job; a new job is Processing until it ends.
    /// </summary>
    public enum ProcessingState
    {
        Processing,
        Done,
        Failed,
        Error
    }
}
