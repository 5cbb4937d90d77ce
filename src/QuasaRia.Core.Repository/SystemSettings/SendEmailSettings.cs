/*
 * Holds the stored send-email system setting: an auth type choice plus separate settings for SMTP
 * basic auth and for SMTP OAuth 2.0, both kept whatever type is chosen. Under opt-in
 * serialization, only the JsonProperty members below are written.
 */
using System.ComponentModel;
using QuasaRia.Core.Repository.Email;
using Newtonsoft.Json;

namespace QuasaRia.Core.Repository.SystemSettings
{
    [JsonObject(MemberSerialization.OptIn)]
    [Description("Send Email Settings")]
    public class SendEmailSettings : SystemSetting
    {
        /// <summary>
        /// The constructor copies this into Name, so every new instance carries this setting name.
        /// </summary>
        public const string SettingName = "Send Email Settings";

        [JsonProperty]
        public SendEmailAuthType SendEmailAuthType { get; set; }
        [JsonProperty]
        public SmtpSettings SmtpBasicAuthSettings { get; set; }
        [JsonProperty]
        public SmtpOAuth20Settings SmtpOAuth20Settings { get; set; }

        /// <summary>
        /// Both sub-settings start non-null, so reading their properties on a new instance does not
        /// throw.
        /// </summary>
        public SendEmailSettings()
        {
            Name = SettingName;
            SendEmailAuthType = SendEmailAuthType.None;
            SmtpBasicAuthSettings = new SmtpSettings();
            SmtpOAuth20Settings = new SmtpOAuth20Settings();
        }
    }

    /// <summary>
    /// Not opt-in, so every public property is serialized, ClientSecret in plain form included.
    /// </summary>
    [JsonObject]
    public class SmtpOAuth20Settings
    {
        public string EmailHost { get; set; }
        public int Port { get; set; }
        public string Mailbox { get; set; }
        public string WellKnownUri { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string Scopes { get; set; }
    }
}
