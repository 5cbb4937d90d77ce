using System;
using System.Linq.Expressions;

namespace QuasaRia.Core.DSLs
{
    /// <summary>
    /// Parses the token at the parser's LookaheadFirst (and what follows it) into an expression.
    /// </summary>
    public interface ITokenParser<T> where T : Enum
    {
        Expression Parse(DslParser<T> parser);
    }
}
