/*
 * A lexical token: its kind from enum T, its source text, and its character span. Tokens created
 * without a position can carry a ReferenceToken, which marks them artificial. IsOperator checks
 * whether the enum value has DslTokenOperatorAttribute. Clone makes a shallow copy.
 */
using System;
using System.Diagnostics;
using QuasaRia.Core.Extensions;

namespace QuasaRia.Core.DSLs
{
    [DebuggerDisplay("{Token}: {Value}")]
    public class DslToken<T> : ICloneable where T : Enum
    {
        public T Token { get; private set; }

        public string Value { get; private set; }

        public int StartIndex { get; private set; }

        /// <summary>
        /// Unlike StartIndex, this can be changed after construction.
        /// </summary>
        public int EndIndex { get; set; }

        public DslToken<T> ReferenceToken { get; set; }

        /// <summary>
        /// True only when a reference token was supplied, which only the three-argument constructor
        /// or the setter can do.
        /// </summary>
        public bool IsArtificialToken => this.ReferenceToken != null;

        public bool IsOperator => this.Token.GetAttribute<DslTokenOperatorAttribute>() != null;

        /// <summary>
        /// Gives an empty value and zero span. The parser uses it for terminator tokens that pad
        /// the lookahead after input ends.
        /// </summary>
        public DslToken(T token) : this(token, string.Empty)
        {
        }

        public DslToken(T token, string value) : this(token, value, null)
        {
        }

        public DslToken(T token, string value, DslToken<T> referenceToken)
        {
            this.Token = token;
            this.Value = value;
            this.ReferenceToken = referenceToken;
        }

        /// <summary>
        /// A token built with a position never gets a ReferenceToken, so it is never artificial.
        /// </summary>
        public DslToken(T token, string value, int startIndex, int endIndex)
        {
            this.Token = token;
            this.Value = value;
            this.StartIndex = startIndex;
            this.EndIndex = endIndex;
        }

        /// <summary>
        /// The copy is shallow, so it shares the same ReferenceToken instance.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        public override string ToString()
        {
            return $"{this.Token}:{this.Value}";
        }
    }
}
