/*
 * Nameable contract that exposes whether member captions exist and the caption itself.
 */
using QuasaRia.Core.CommonInterfaces;

namespace QuasaRia.Core.Catalog.SerializedObjects.Dimensions
{
    public interface IHasMemberCaptions:INameable
    {
        bool HasMemberCaptions { get; }
        MemberCaption MemberCaption { get; }
    }
}
