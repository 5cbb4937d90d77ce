/*
 * Declares Fill, which takes a tuple cache and returns int.
 */
using QuasaRia.Core.Olap.Caching;

namespace QuasaRia.Core.Engine.DataProviders
{
    public interface ITupleGenerator
    {
        int Fill(ITupleCache tupleCache);
    }
}
