/*
 * Wraps a connection member and its data provider so that a schema can be shown and picked. Its
 * name, schema identifier, catalog version and schema provider are all read through to those two
 * objects each time.
 */
using QuasaRia.Core.CommonInterfaces.Schema;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Olap.Elements.Members.Connections;
using QuasaRia.Core.Olap.Schema;

using System;

namespace QuasaRia.UI.WPF.ViewModels.NewReport
{
    public class SchemaViewModel : QuasaRiaViewModel
    {
        public ConnectionMember ConnectionMember { get; private set; }

        /// <summary>
        /// Each read goes to ConnectionMember, so it throws if the constructor was given a null
        /// member.
        /// </summary>
        public string Name => ConnectionMember.UniqueName.ToName();
        public ISchemaProvider SchemaProvider => _dataProvider.Schema;
        public string ERP => ConnectionMember.SchemaIdentifier.Name;
        public double CatalogVersion => ConnectionMember.SchemaIdentifier.Version;
        public ISchemaIdentifier SchemaIdentifier => ConnectionMember.SchemaIdentifier;

        IDataProvider _dataProvider;
        public SchemaViewModel(ConnectionMember connectionMember, IDataProvider dataProvider)
        {
            ConnectionMember = connectionMember;
            _dataProvider = dataProvider;
        }
    }
}
