/*
 * Keeps one IErpSecurityProvider per connection name and fans user and group lookups out to all of
 * them. Each query method walks the dictionary and returns one SecurityProviderResult per
 * connection, tagged with that connection's name. Callers can then tell which ERP connection each
 * user or group came from. Users and Groups copy each provider's whole list. User and Group ask
 * each provider for one named entry and add whatever it returns as the single item.
 */
using System;
using System.Collections.Generic;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.ERP.Security.UserGroups;

namespace QuasaRia.Core.ERP.Security
{
    public class ErpSecurityProviderCollection
    {
        /// <summary>
        /// The comparer ignores case, so "Sales" and "SALES" share one slot.
        /// </summary>
        private Dictionary<string, IErpSecurityProvider> securityProvidersByConnectionName = new Dictionary<string, IErpSecurityProvider>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Null or empty names and null providers are rejected before storing. An existing entry
        /// under the same name is replaced.
        /// </summary>
        public void AddSecurityProvider(string connectionName, IErpSecurityProvider erpSecurityProvider)
        {
            Contract.RequiresNotNullOrEmpty(connectionName, nameof(connectionName));
            Contract.RequiresNotNull(erpSecurityProvider, nameof(erpSecurityProvider));

            securityProvidersByConnectionName[connectionName] = erpSecurityProvider;
        }

        public IEnumerable<SecurityProviderResult<ErpUser>> Users()
        {
            List<SecurityProviderResult<ErpUser>> results = new List<SecurityProviderResult<ErpUser>>();
            foreach (var securityProvider in securityProvidersByConnectionName)
            {
                var result = new SecurityProviderResult<ErpUser> {ConnectionName = securityProvider.Key};
                result.Items.AddRange(securityProvider.Value.Users());
                results.Add(result);
            }

            return results;
        }

        public IEnumerable<SecurityProviderResult<ErpGroup>> Groups()
        {
            List<SecurityProviderResult<ErpGroup>> results = new List<SecurityProviderResult<ErpGroup>>();
            foreach (var securityProvider in securityProvidersByConnectionName)
            {
                var result = new SecurityProviderResult<ErpGroup>() {ConnectionName = securityProvider.Key};
                result.Items.AddRange(securityProvider.Value.Groups());
                results.Add(result);
            }

            return results;
        }

        /// <summary>
        /// Every connection yields a result with exactly one item, even when its provider finds
        /// nothing.
        /// </summary>
        public IEnumerable<SecurityProviderResult<ErpUser>> User(string name)
        {
            List<SecurityProviderResult<ErpUser>> results = new List<SecurityProviderResult<ErpUser>>();
            foreach (var securityProvider in securityProvidersByConnectionName)
            {
                var result = new SecurityProviderResult<ErpUser>();
                result.ConnectionName = securityProvider.Key;
                result.Items.Add(securityProvider.Value.User(name));
                results.Add(result);
            }

            return results;
        }

        public IEnumerable<SecurityProviderResult<ErpGroup>> Group(string name)
        {
            List<SecurityProviderResult<ErpGroup>> results = new List<SecurityProviderResult<ErpGroup>>();
            foreach (var securityProvider in securityProvidersByConnectionName)
            {
                var result = new SecurityProviderResult<ErpGroup>();
                result.ConnectionName = securityProvider.Key;
                result.Items.Add(securityProvider.Value.Group(name));
                results.Add(result);
            }

            return results;
        }

        /// <summary>
        /// T is limited to ErpUserGroup, so one result shape serves both users and groups.
        /// </summary>
        public class SecurityProviderResult<T> where T:ErpUserGroup
        {
            public string ConnectionName { get; set; }
            public List<T> Items { get; } = new List<T>();
        }
    }
}
