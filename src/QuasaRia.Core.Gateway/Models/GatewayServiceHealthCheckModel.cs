namespace QuasaRia.Core.Gateway.Models
{
    public class GatewayServiceHealthCheckModel
    {
        /// <summary>
        /// Gets or sets the service name.
        /// </summary>
        public string ServiceName { get; set; }

        /// <summary>
        /// Gets or sets the service error message.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gets whether the service is OK (indicated by empty ErrorMessage)
        /// </summary>
        public bool ServiceOk => string.IsNullOrEmpty(ErrorMessage);
    }
}
