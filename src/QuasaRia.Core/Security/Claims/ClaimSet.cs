/*
 * Keeps claims in a dictionary keyed by claim type, so a set holds at most one claim per type.
 * Adding a claim whose type is already present replaces the old one. Only that dictionary is
 * serialized.
 */
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.CommonInterfaces.Claims;
using QuasaRia.Core.Collections.Dictionaries;
using Newtonsoft.Json;

namespace QuasaRia.Core.Security.Claims
{
	[JsonObject(MemberSerialization.OptIn)]
	public class ClaimSet : IClaimSet
	{
		[JsonProperty]
		private JsonSerializableDictionary<string, System.Security.Claims.Claim> claims =
			new JsonSerializableDictionary<string, System.Security.Claims.Claim>();

		public IEnumerable<System.Security.Claims.Claim> Claims => claims.Values;

		public ClaimSet() { }

		public ClaimSet(IEnumerable<System.Security.Claims.Claim> newClaims)
		{
			// Later claims overwrite earlier ones of the same type, and a null sequence throws.
			newClaims.ToList().ForEach(c => claims[c.Type] = c);
		}

		public ClaimSet(ClaimSet other) : this(other.Claims)
		{
		}

		public IClaimSet Merge(IClaimSet other)
		{
			// Union yields this set's claims before the other's, and the constructor assigns them
			// in that order. So when both sets share a type, the other set's claim is the one
			// kept.
			return new ClaimSet(claims.Values.Union(other.Claims));
		}

		public System.Security.Claims.Claim FindClaim(string type)
		{
			// Returns null when no claim of that type is present.
			claims.TryGetValue(type, out var claim);
			return claim;
		}

		public bool HasClaim(string type)
		{
			return claims.ContainsKey(type);
		}

		public void Add(System.Security.Claims.Claim claim)
		{
			claims[claim.Type] = claim;
		}

		/// <summary>
		/// Removes by type only, so a stored claim of that type goes even if its value differs from
		/// the argument's.
		/// </summary>
		public bool Remove(System.Security.Claims.Claim claim)
		{
			return Remove(claim.Type);
		}

		public bool Remove(string claimType)
		{
			return claims.Remove(claimType);
		}
	}
}
