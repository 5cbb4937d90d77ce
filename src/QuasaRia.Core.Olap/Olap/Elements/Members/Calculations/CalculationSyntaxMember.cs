namespace QuasaRia.Core.Olap.Elements.Members.Calculations
{
    using QuasaRia.Core.Contracts;
    using QuasaRia.Core.Data;
    using QuasaRia.Core.Olap.Elements.Dimensions;

    /// <summary>
    /// A abstract type to store members with syntax symbols that do not correspond to underlying model
    /// members.  These are wrappers that forward validation and execution logic to Members defined for
    /// the syntax.
    /// </summary>
    public class CalculationSyntaxMember : Member
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CalculationSyntaxMember"/> class.
        /// </summary>
        /// <param name="dimension">The owning dimension.</param>
        /// <param name="operandKey">The original operand key to key off during validation.</param>
        /// <param name="name">Displayable name for the member.</param>
        public CalculationSyntaxMember(Dimension dimension, string operandKey, string name)
        {
            // The dimension is needed here because the unique name is built from it.
            Contract.RequiresNotNull(dimension, nameof(dimension));
            Contract.RequiresNotNullOrEmpty(operandKey, nameof(operandKey));

            this.Dimension = dimension;
            this.OperandKey = operandKey;
            this.IsDatabaseMember = false;
            // The code value holds the syntax name, which ToExpression writes after the dimension
            // as Dimension.Name.
            this.CodeValue = new Variant(name);
            this.UniqueName = dimension.CreateChildUniqueName(name);
        }

        /// <summary>
        /// Gets the key that the operand is associated to for
        /// the disambiguation of syntactic .XXX operands
        /// </summary>
        public string OperandKey { get; private set; }

        /// <summary>
        /// Generates the textual representation of this syntax member.
        /// </summary>
        /// <returns>Calculation syntax.</returns>
        public override string ToExpression()
        {
            // Produces the dimension unique name, a dot, then the syntax name, for example a
            // dimension name followed by ".AllSelected".
            return string.Format("{0}.{1}", this.Dimension.UniqueName, this.CodeValue);
        }
    }
}
