namespace QuasaRia.Core.Olap.Selections
{
    using System.Collections.Generic;
    using Elements.Members;

    /// <summary>
    /// Responsible for holding the results of an expression parsing by the <see cref="ExpressionParser"/>.
    /// </summary>
    public class ExpressionParserResult
    {
        /// <summary>
        /// All lists start empty and are never null, so callers can add without checks.
        /// </summary>
        public ExpressionParserResult()
        {
            this.Members = new List<Member>();
            this.InvalidMembers = new List<Member>();
            this.ValidationErrors = new List<string>();
        }

        /// <summary>
        /// Gets the collection of valid <see cref="Members"/> which were parsed from the expression.
        /// </summary>
        public List<Member> Members { get; }

        /// <summary>
        /// Gets the collection of "invalid" members which were parsed from th expression.
        /// 
        /// Invalid meaning, members which did not exist in the database, are not a variable member or
        /// aren't a calculated member.
        /// </summary>
        public List<Member> InvalidMembers { get; }

        /// <summary>
        /// Gets a collection of validation errors which occurred during the parsing.  If this list has any errors,
        /// the Members may be invalid.
        /// </summary>
        public List<string> ValidationErrors { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the negation symbol "&lt;Negate&gt;" was found in the expression.
        /// </summary>
        public bool? Negate { get; set; }
    }
}
