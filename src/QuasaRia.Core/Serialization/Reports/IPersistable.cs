/*
 * Lets an object reset its non-persisted state, returning a bool result.
 */
namespace QuasaRia.Core.Serialization.Reports
{
    public interface IPersistable
    {
        bool ResetNonPersistables(ResetNonPersistablesEventArgs args);
    }
}
