namespace QuasaRia.Core.Data
{
    /// <summary>
    /// The kind of value a <see cref="Variant"/> holds; default(Variant) is Unknown.
    /// </summary>
    public enum VariantType
    {
        Unknown = 0,
        Integer,
        Decimal,
        Double,
        Boolean,
        String,
        Date,
        DateTime,
        Timespan,
        Guid
    }
}
