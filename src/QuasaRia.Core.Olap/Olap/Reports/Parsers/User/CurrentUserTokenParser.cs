/*
 * Parses a token that evaluates to the current user's display name. It consumes the token and an
 * optional empty "()" pair, then reads the full name from the security principal. When the full
 * name is null or empty, it falls back to the username. The name is captured at parse time as a
 * constant expression.
 */
using QuasaRia.Core.DSLs;
using QuasaRia.Core.Security;
using QuasaRia.Core.Security.SecurityInfo;
using System;
using System.Linq.Expressions;

namespace QuasaRia.Core.Olap.Reports.Parsers.User
{
	public class CurrentUserTokenParser<T> : ITokenParser<T>
		where T : Enum
	{
		private T openParenthesisToken;
		private T closeParenthesisToken;
		private ISecurityInfo securityInfo;

		public CurrentUserTokenParser(T openParenthesisToken, T closeParenthesisToken, ISecurityInfo securityInfo)
		{
			this.openParenthesisToken = openParenthesisToken;
			this.closeParenthesisToken = closeParenthesisToken;
			this.securityInfo = securityInfo;
		}

		public Expression Parse(DslParser<T> parser)
		{
			// Discard current CURRENTUSER token.
			parser.DiscardToken();

			// Parentheses are optional, but when written they must enclose nothing, or
			// DiscardToken throws.
			if(parser.LookaheadFirst.Token.Equals(openParenthesisToken))
			{
				parser.DiscardToken(); // Discard (
				parser.DiscardToken(closeParenthesisToken, false); // Discard ) (throw an exception if token is not closing parenthesis)
			}

			string result = AuthenticationHelper.GetFullName(securityInfo.ClaimsPrincipal);
			// An empty full name counts as missing, so a user with no display name still yields
			// their username.
			if (string.IsNullOrEmpty(result))
			{
				result = AuthenticationHelper.GetUsername(securityInfo.ClaimsPrincipal);
			}

			return Expression.Constant(result);
		}
	}
}
