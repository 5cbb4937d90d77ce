namespace QuasaRia.Core.Gateway.Models
{
    /// <summary>
    /// Processing related information (message and state)
    /// </summary>
    public class ProcessingStateData
    {
        /// <summary>
        /// Both values are set only through the methods below, so State and message change together
        /// in Update.
        /// </summary>
        public string LatestMessage { get; private set; }
        public ProcessingState State { get; private set; }
        
        /// <summary>
        /// Updates the latest message.
        /// </summary>
        public void UpdateMessage(string latestMessage)
        {
            LatestMessage = latestMessage;
        }

        /// <summary>
        /// Updates the state and message of the processing service.
        /// </summary>
        public void Update(ProcessingState state, string latestMessage)
        {
            State = state;
            LatestMessage = latestMessage;
        }
    }
}
