/*
 * Adds nothing to the base class, so users come from erp and security groups from ice.
 */
using QuasaRia.Core.ERP.Security;
using QuasaRia.Core.Olap.DataProviders;

namespace QuasaRia.Core.ERP.Epicor.Security.v10x
{
    public class Epicor10SecurityProvider : EpicorSecurityProvider
    {
        public Epicor10SecurityProvider(IDataProvider dataProvider) : base(dataProvider) {}
    }
}
