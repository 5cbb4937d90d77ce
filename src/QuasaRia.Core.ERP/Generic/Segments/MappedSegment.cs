/*
 * Empty base that lets ERP-specific segment mappings share one list type.
 */
namespace QuasaRia.Core.ERP.Generic.Segments
{
    public abstract class MappedSegment
    {
    }
}
