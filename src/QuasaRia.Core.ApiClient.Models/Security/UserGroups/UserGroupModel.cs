using System;
using QuasaRia.Core.CommonInterfaces;

namespace QuasaRia.Core.ApiClient.Models.Security.UserGroups
{
    /// <summary>
    /// Encapsulates a QuasaRia user or group object for use with the API.
    /// </summary>
    public class UserGroupModel : IHasNameAndId
    {
        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>
        /// The id.
        /// </value>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the type of the user group.
        /// </summary>
        /// <value>
        /// The type of the user group.
        /// </value>
        public string UserGroupType { get; set; }
    }
}
