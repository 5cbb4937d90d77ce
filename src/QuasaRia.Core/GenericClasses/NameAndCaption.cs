namespace QuasaRia.Core.GenericClasses
{
    /// <summary>
    /// A name with its display caption.
    /// </summary>
    public class NameAndCaption
    {
        public string Name { get; set; }

        public string Caption { get; set; }
    }
}
