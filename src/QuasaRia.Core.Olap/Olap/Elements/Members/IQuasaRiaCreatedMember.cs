using QuasaRia.Core.Data;
using QuasaRia.Core.Olap.Elements.Dimensions;

namespace QuasaRia.Core.Olap.Elements.Members
{
    /// <summary>
    ///   Used to do update operations on the wrapping dimension if a QuasaRia created member has changes
    /// </summary>
    public interface IQuasaRiaCreatedMember
    {
        string UniqueName { get; }
        Variant CodeValue { get; }

        /// <summary>
        /// Returns true when the dimension was changed.
        /// </summary>
        bool UpdateQuasaRiaCreatedDimension(IQuasaRiaCreatedDimension updatedDimension);
        /// <summary>
        /// Used to decide whether the member needs sending upstream.
        /// </summary>
        bool HasChanges(IQuasaRiaCreatedMember other);
    }
}
