/*
 * Exposes the unique name of the cube an object refers to.
 */
namespace QuasaRia.Core.Olap.Schema.EventArgs
{
    public interface IHasCubeUniqueName
    {
        string CubeUniqueName { get; }
    }
}
