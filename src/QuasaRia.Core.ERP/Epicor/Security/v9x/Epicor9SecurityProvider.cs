/*
 * Reads both UserFile and SecGroup from the dbo schema instead of the base class's erp and ice.
 */
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.ERP.Security;

namespace QuasaRia.Core.ERP.Epicor.Security.v9x
{
    public class Epicor9SecurityProvider : EpicorSecurityProvider
    {
        public override string UserTableSchema => "dbo";
        public override string SecurityGroupTableSchema => "dbo";

        public Epicor9SecurityProvider(IDataProvider dataProvider) : base(dataProvider) {}
    }
}
