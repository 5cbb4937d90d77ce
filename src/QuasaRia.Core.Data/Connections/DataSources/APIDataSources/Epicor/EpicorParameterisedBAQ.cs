/*
 * Wraps a parameterised query held by an Epicor service layer data source: the constructor turns
 * SQL into a BAQ and creates it, RunQuery runs it with parameters, and DeleteQuery or Dispose
 * removes it.
 */
using System;
using QuasaRia.Core.Data.Entities;
using System.Threading.Tasks;
using Newtonsoft.Json;
using QuasaRia.Core.Data.Parameters;

namespace QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Epicor
{
    public class EpicorParameterisedBAQ : IDisposable
    {
        protected EpicorServiceLayerDataSource eslds;
        protected EpicorSubQueryBuilder builder;
        protected string queryName;
        private bool disposed = false;

        public EpicorParameterisedBAQ(EpicorServiceLayerDataSource eslds, string paramQuery, Entity columnDataTypeLookupEntity)
        {
            this.eslds = eslds;

            // queryName is set through the out parameter and is the only key later runs and
            // deletes use.
            builder = eslds.SQLToBAQ(paramQuery, columnDataTypeLookupEntity, out queryName);

            var jsonQuery = builder.Baq.ToJson();

            Task.Run(async () => await eslds.CreateBAQ(jsonQuery)).Wait();
        }

        public string RunQuery(QueryParameterCollection parameters)
        {
            string jsonResult = null;

            // Wait rethrows any RunBAQ failure as an AggregateException.
            Task.Run(async () => jsonResult = await eslds.RunBAQ(queryName, parameters, queryName)).Wait();

            return jsonResult;
        }

        public void DeleteQuery()
        {
            // Deletion happens at most once, so Dispose after an explicit DeleteQuery does
            // nothing; if DeleteBAQ throws, the flag stays false.
            if (!disposed)
            {
                Task.Run(async () => await eslds.DeleteBAQ(queryName)).Wait();

                disposed = true;
            }
        }

        public void Dispose()
        {
            DeleteQuery();
        }
    }
}
