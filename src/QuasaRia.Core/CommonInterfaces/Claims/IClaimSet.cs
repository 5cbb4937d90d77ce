using System.Collections.Generic;

namespace QuasaRia.Core.CommonInterfaces.Claims
{
	/// <summary>
	/// A set of claims holding at most one claim per claim type.
	/// </summary>
	public interface IClaimSet
	{
		IEnumerable<System.Security.Claims.Claim> Claims { get; }

		IClaimSet Merge(IClaimSet other);

		System.Security.Claims.Claim FindClaim(string type);

		bool HasClaim(string type);

		void Add(System.Security.Claims.Claim claim);

		bool Remove(System.Security.Claims.Claim claim);

		bool Remove(string claimType);
	}
}
