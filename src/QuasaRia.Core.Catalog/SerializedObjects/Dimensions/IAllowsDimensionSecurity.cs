/*
 * Flag contract reporting whether an object permits dimension security.
 */
namespace QuasaRia.Core.Catalog.SerializedObjects.Dimensions
{
    public interface IAllowsDimensionSecurity
    {
        bool AllowsDimensionSecurity { get; }
    }
}
