using System.ComponentModel;
using Newtonsoft.Json;

namespace QuasaRia.Core.Repository.SystemSettings
{
    [JsonObject(MemberSerialization.OptIn)]
    [Description("Reset Password")]
    public class ResetPasswordSystemSetting : SystemSetting
    {
        public const string SettingName = "Reset Password";

        /// <summary>
        /// Controls whether users with "reset own password" permissions are able to reset their own passwords.
        /// </summary>
        [JsonProperty]
        public bool Enabled { get; set; }

        /// <summary>
        /// Absolute file path to a file containing customized HTML text for "forgot password" emails.
        /// </summary>
        [JsonProperty]
        public string CustomizedEmailOverrideFilePath { get; set; }

        /// <summary>
        /// Default token lifetime in hours, used unless TokenDurationHours is changed.
        /// </summary>
        private const int DefaultTokenDuration = 2;

        /// <summary>
        /// The number of hours that the token will last before it expires.
        /// </summary>
        [JsonProperty]
        public int TokenDurationHours { get; set; } = DefaultTokenDuration;

        public ResetPasswordSystemSetting()
        {
            Name = SettingName;
        }
    }
}
