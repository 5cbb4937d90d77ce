namespace QuasaRia.Core.Olap.Elements.Dimensions
{
    /// <summary>
    /// Marker interface for dimensions which follow this pattern. 
    /// </summary>
    public interface IDimensionHasCodeAndCaption
    {
        /// <summary>
        /// False when the dimension members carry only codes without captions.
        /// </summary>
        bool HasCaptions { get; }
    }
}
