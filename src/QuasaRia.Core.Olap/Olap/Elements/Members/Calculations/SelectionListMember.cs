namespace QuasaRia.Core.Olap.Elements.Members.Calculations
{
    using QuasaRia.Core.Data;
    using QuasaRia.Core.Olap.Elements.Dimensions;

    /// <summary>
    /// Concrete implementation of a SelectionList syntax member.
    /// </summary>
    public class SelectionListMember : CalculationSyntaxMember
    {
        /// <summary>
        /// The syntax member static name.
        /// </summary>
        private const string Name = "AllSelected";

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectionListMember"/> class.
        /// </summary>
        /// <param name="dimension">The owning hierarchy.</param>
        /// <param name="operandKey">The key value to disambiguate expression terms against.</param>
        public SelectionListMember(Dimension dimension, string operandKey) : base(dimension, operandKey, SelectionListMember.Name)
        {
        }

        /// <summary>
        /// Get the proper member to be used in selection syntax.
        /// </summary>
        /// <returns>
        /// The Member in the reports syntax tree to use in selection making.
        /// </returns>
        public override Member SelectionMember()
        {
            // In a selection, AllSelected stands for a wildcard member over every member of the
            // dimension.
            return MemberUtils.CreateWildCardMember(this.Dimension, new Variant("*"));
        }
    }
}
