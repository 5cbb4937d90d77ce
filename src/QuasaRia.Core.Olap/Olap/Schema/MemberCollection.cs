using System.Collections.Generic;
using System.Linq;

using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members;

namespace QuasaRia.Core.Olap.Schema
{
	/// <summary>
	/// Collection wrapper for a collection of <see cref="Member">Members</see>
	/// in a <see cref="Dimension">Dimension</see>.
	/// Constructs and maintans a mapping PK->Member and an index by the
	/// members <see cref="Member.UniqueName">UniqueName</see>.
	/// <br />
	/// Can handle mulitple members with the same PK. The members collecion will be
	/// appened to as members enter the collection, such that the Member with the
	/// PK->Member mapping will always be the *LAST* members mapped (put in the
	/// member collection).
	/// </summary>
	public class MemberCollection
	{
		public IEnumerable<Member> Members { get; private set; }

		/// <summary>
		/// Gets the Dimension that this Member Collection references.
		/// </summary>
		public Dimension Dimension { get; private set; }

		/// <summary>
		/// This Dictionary holds the mapping of Code->Member for all members in
		/// this Collection.
		/// </summary>
		public Dictionary<Variant, Member> MembersByCodeValue { get; } = new Dictionary<Variant, Member>();

		/// <summary>
		/// Holds the mapping of unique name -> Member to allow rapid lookup.
		/// </summary>
		public Dictionary<string, Member> MembersByUniqueName { get; } = new Dictionary<string, Member>();

		/// <summary>
		/// Creates a new collection of <paramref name="members" />.
		/// </summary>
		/// <param name="dimension">A parent dimension for the collection.</param>
		/// <param name="members">The collection of members to wrap.</param>
		public MemberCollection(Dimension dimension, IEnumerable<Member> members)
		{
			Contract.RequiresNotNull(dimension, "dimension");
			Contract.RequiresNotNull(members, "members");

			this.Members = members;
			this.Dimension = dimension;

			// Members is enumerated again by Count(), so a lazy sequence is evaluated more than
			// once.
			Member[] cachedMembers = this.Members.ToArray();

			// Place the Members into two HashDictionaries.  Keep in mind that
			// members will be unsorted when they get here due to the way caching
			// works across selections, and new selections
			for (int i = members.Count() - 1; i >= 0; i--)
			{
				CacheMember(cachedMembers[i]);
			}
		}

		/// <summary>
		/// Gets a member from the catalog with the given <paramref name="memberUniqueName" />.
		/// </summary>
		/// <param name="memberUniqueName">unique name of member to retrieve.</param>
		/// <returns>A member corresponding to the specified unique name.</returns>
		/// <example>
		/// <c>Member member = catalog.CurrentCube.GetDimension("Account").GetMember("[Account].[Sales]");</c>
		/// </example>
		/// <exception cref="System.ArgumentException">If memberUniqueName is null or empty.</exception>
		/// <returns><c>null</c> if the member cannot be found.</returns>
		public Member GetMember(string memberUniqueName)
		{
			Contract.RequiresNotNullOrEmpty(memberUniqueName, "memberUniqueName");

			// Lookups are case-insensitive because the keys are stored lowercased with the
			// invariant culture; a null or empty name fails the contract check.
			string tmpMemberUniqueName = memberUniqueName.ToLowerInvariant();

			Member retVal;
			this.MembersByUniqueName.TryGetValue(tmpMemberUniqueName, out retVal);

			return retVal;
		}

		/// <summary>
		/// Gets a member from the collection with the given code (the "Key" of a Member).
		/// </summary>
		/// <param name="codeValue">The code of the Member in the Collection.</param>
		/// <returns>The member or "null" if the code specified does not exist in this collection.</returns>
		public Member GetMemberByCode(Variant codeValue)
		{
			Variant code = codeValue;
			Member retVal;

			// The code is converted to the dimension's source type when the types differ, so for
			// example a string "100" can find an integer-coded member. If conversion fails, the
			// original code is looked up and usually misses.
			if ((this.Dimension.DataSourceDataType != codeValue.DotNetType) 
				&& codeValue.TryConvert(this.Dimension.DataSourceDataType, out object convertedValue))
			{
				code = new Variant(convertedValue);
			}
			this.MembersByCodeValue.TryGetValue(code, out retVal);

			return retVal;
		}

		/// <summary>
		/// Adds <paramref name="members" /> to those maintained by this collection
		/// for quick retrieval by <see cref="Member.UniqueName">UniqueName</see>.
		/// </summary>
		/// <remarks>
		/// When duplicate unique names are detected, this will replace the mapping
		/// but preserve the contents of the Members collection.
		/// </remarks>
		/// <param name="members">A collection of <see cref="Member">Members</see> to add to this  collection.</param>
		public void AddMembers(IEnumerable<Member> members)
		{
			// Added in sequence order, so a later duplicate replaces the earlier mapping. The
			// Members sequence itself is not extended.
			members.ForEach(m => CacheMember(m));
		}

		private void CacheMember(Member member)
		{
			// A duplicate code or name overwrites the existing entry instead of throwing.
			this.MembersByCodeValue[member.CodeValue] = member;
			this.MembersByUniqueName[member.UniqueName.ToLowerInvariant()] = member;
		}
	}
}
