/*
 * Wraps a list of PritenexApiError entries; the list starts empty and cannot be replaced, only
 * filled.
 */
namespace QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex.Errors
{
    using System.Collections.Generic;

    public class PritenexApiErrorCollection
    {
        public List<PritenexApiError> ErrorMessages { get; } = new ();
    }
}
