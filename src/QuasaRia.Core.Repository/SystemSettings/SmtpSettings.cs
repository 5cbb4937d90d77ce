/*
 * System setting for sending mail: server address, port, sender address, TLS/SSL flag and either
 * anonymous access or a username and password. Each value is serialized under the camel-case name
 * given in its JsonProperty, so those names must stay stable for stored settings to load.
 */
using System.ComponentModel;
using Newtonsoft.Json;

namespace QuasaRia.Core.Repository.SystemSettings
{
    [JsonObject(MemberSerialization.OptIn)]
    [Description("SMTP Server Settings")]
    public class SmtpSettings : SystemSetting
    {
        public const string SettingName = "SMTP Server Settings";

        [JsonProperty(PropertyName = "serverAddress")]
        public string ServerAddress { get; set; }

        [JsonProperty(PropertyName = "fromEmailAddress")]
        public string FromEmailAddress { get; set; }

        [JsonProperty(PropertyName = "anonymousAuthentication")]
        public bool AnonymousAuthentication { get; set; }

        [JsonProperty(PropertyName = "username")]
        public string Username { get; set; }

        [JsonProperty(PropertyName = "password")]
        public string Password { get; set; }

        [JsonProperty(PropertyName = "port")]
        public int Port { get; set; }

        [JsonProperty(PropertyName = "requireTlsSsl")]
        public bool RequireTlsSsl { get; set; }

        public SmtpSettings()
        {
            Name = SettingName;
        }
    }
}
