namespace QuasaRia.Core.Olap.Elements.Members.Data.Values
{
    using QuasaRia.Core.Data;
    using QuasaRia.Core.Olap.Elements.Dimensions;
    using QuasaRia.Core.Olap.Reports.Calculations;
    using QuasaRia.Core.Reports.Olap.Captions;
    using Newtonsoft.Json;

    /// <summary>
    /// Provides an error member for any dimension.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ErrorMember : AttributeMember, IValueMember
    {
        /// <summary>
        /// Gets the error enum value associated with this error member.
        /// </summary>
        public CalculationError Error
        {
            get { return error; }
        }

        /// <summary>
        /// The error enum value associated with this error member.
        /// </summary>
        private CalculationError error;

        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorMember"/> class.
        /// </summary>
        /// <param name="dimension">The dimension that this member belongs to.</param>
        /// <param name="error">An enum value describing the error this member represents.</param>
        public ErrorMember(Dimension dimension, CalculationError error)
            : this(dimension)
        {
            // The error is only stored after the chained constructor has set the dimension, unique
            // name and code.
            this.error = error;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorMember"/> class.
        /// </summary>
        /// <param name="dimension">The dimension that this member belongs to.</param>
        [JsonConstructor]
        protected ErrorMember(Dimension dimension)
            : base()
        {
            Dimension = dimension;
            // Every error member has the same unique name whatever its error value, so the name
            // alone cannot tell errors apart; read Error for that.
            UniqueName = dimension.CreateChildUniqueName("#ERROR");
            codeValue = new Variant("#ERROR");
        }

        public override Variant EvaluateMemberCaption(MemberCaption memberCaption)
        {
            // The default caption is the fixed text "#ERROR", which is also its code.
            return new Variant(captionOverride == null ? "#ERROR" : captionOverride);
        }

        /// <summary>
        /// Gets an instance of an error member for the dimension passed in.
        /// </summary>
        /// <param name="dimension">The dimension for the member.</param>
        /// <param name="error">An enum value describing the error the member represents.</param>
        /// <returns>An <see cref="ErrorMember"/>.</returns>
        public static ErrorMember Get(Dimension dimension, CalculationError error)
        {
            // For the most part, Error members in a calculated fact table specify a different
            // CalculationError enum value, so it doesn't make sense to cache them.  We create
            // new instances each time it's called, so that down stream components that look
            // at the Error property can retrieve a valid value.
            return new ErrorMember(dimension, error);
        }
    }
}
