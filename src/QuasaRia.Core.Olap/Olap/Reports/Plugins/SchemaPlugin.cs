/*
 * Hides chosen members and dimensions from a report's schema queries. After the schema returns
 * dimensions or members, the handlers remove whatever is marked hidden from the result. Hidden
 * members are held in three places: the serialized list, an index by dimension, and an index by
 * unique name. HideMember, UnhideMember and ResetNonPersistables keep all three in step. Only the
 * member list and the dimension list are serialized, so ResetNonPersistables rebuilds both indexes
 * and re-validates each entry against the current schema. Initialize subscribes the two handlers
 * once, and Dispose removes them.
 */
using QuasaRia.Core.Collections;
using QuasaRia.Core.Collections.Dictionaries;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Olap.Schema.EventArgs;
using QuasaRia.Core.Reports;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Core.Reports.Plugins;
using QuasaRia.Core.Security;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.Serialization.Reports;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRia.Core.Olap.Reports.Plugins
{
	[JsonObject(MemberSerialization.OptIn)]
	[PluginPriority(Double.MaxValue)]
	public class SchemaPlugin : OlapPlugin
	{
		private bool initialized;

		#region HiddenMembers

		public IEnumerable<Member> HiddenMembers
		{
			get { return hiddenMembers; }
		}

		[JsonProperty]
		private UniqueList<Member> hiddenMembers = new UniqueList<Member>();
		/// <summary>
		/// Derived from hiddenMembers and not serialized; GetMembers reads it to find the members
		/// to strip for a queried dimension.
		/// </summary>
		private MultiValueDictionary<Dimension, Member> hiddenMembersInDimension = new MultiValueDictionary<Dimension, Member>();
		/// <summary>
		/// Derived from hiddenMembers and not serialized. If two hidden members share a unique
		/// name, the last one added wins.
		/// </summary>
		private Dictionary<string, Member> hiddenMembersByUniqueName = new Dictionary<string, Member>();

		#endregion

		#region HiddenDimensions

		public IEnumerable<Dimension> HiddenDimensions
		{
			get { return hiddenDimensions; }
		}

		[JsonProperty]
		private UniqueList<Dimension> hiddenDimensions = new UniqueList<Dimension>();

		#endregion

		/// <summary>
		/// Creates a new SchemaPlugin for the given report with the given user.
		/// </summary>
		/// <param name="report">the report the plugin will be added to</param>
		/// <param name="securityInfo"></param>
		public SchemaPlugin(OlapReport report, ISecurityInfo securityInfo)
			: base(report, securityInfo)
		{
			Initialize(report, securityInfo);
		}

		/// <summary>
		/// Constructor for deserialization.
		/// </summary>
		public SchemaPlugin()
		{
			// Empty constructor needed for deserialization.
		}

		#region HideMembers()

		public void HideMembers(IEnumerable<Member> members)
		{
			Contract.RequiresNotNull(members, "members");

			// Replaces the whole hidden set instead of adding to it; passing an empty sequence
			// unhides every member.
			hiddenMembers.Clear();
			hiddenMembersInDimension = new MultiValueDictionary<Dimension, Member>();
			hiddenMembersByUniqueName.Clear();

			members.ForEach(HideMember);
		}

		#endregion

		#region HideMember()

		public void HideMember(Member member)
		{
			Contract.RequiresNotNull(member, "member");
			Contract.RequiresNotNull(member.Dimension, "Dimension");
			Contract.RequiresNotNullOrEmpty(member.UniqueName, member.UniqueName);

			// A member that is already hidden is skipped, so the dimension index never gets a
			// second entry for it.
			if (hiddenMembers.Contains(member) == false)
			{
				hiddenMembers.Add(member);
				hiddenMembersInDimension.Add(member.Dimension, member);
				hiddenMembersByUniqueName[member.UniqueName] = member;
			}
		}


		#endregion

		#region UnhideMembers()

		public void UnhideMembers(IEnumerable<Member> members)
		{
			Contract.RequiresNotNull(members, "members");

			members.ForEach(UnhideMember);
		}

		#endregion

		#region UnhideMember()

		public void UnhideMember(Member member)
		{
			Contract.RequiresNotNull(member, "member");
			Contract.RequiresNotNull(member.Dimension, "Dimension");
			Contract.RequiresNotNullOrEmpty(member.UniqueName, member.UniqueName);

			hiddenMembers.Remove(member);
			hiddenMembersInDimension.Remove(member.Dimension, member);
			hiddenMembersByUniqueName.Remove(member.UniqueName);
		}

		#endregion

		#region HideDimensions()

		/// <summary>
		/// Replaces the hidden dimensions; passing an empty sequence unhides them all.
		/// </summary>
		public void HideDimensions(IEnumerable<Dimension> dimensions)
		{
			hiddenDimensions.Clear();
			hiddenDimensions.AddRange(dimensions);
		}

		#endregion

		#region UnhideDimensions()

		public void UnhideDimensions(IEnumerable<Dimension> dimensions)
		{
			foreach (Dimension dimension in dimensions)
			{
				hiddenDimensions.Remove(dimension);
			}
		}

		#endregion

		#region ResetNonPersistables()

		public override bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
		{
			base.ResetNonPersistables(args);

			// Rebinds the hidden elements to the dimensions in the reset arguments and then
			// rebuilds both member indexes. A hidden dimension is dropped when the arguments lack
			// it or hold it as another runtime type. Otherwise it copies its state from the
			// argument's dimension. For example, if a hidden dimension is absent from the
			// arguments, it is removed, and so is every hidden member of it whose own reset
			// succeeds.
			OlapResetNonPersistablesEventArgs newArgs =
				(OlapResetNonPersistablesEventArgs) args.Clone();
			Dictionary<string, Dimension> hiddenDimensionsForRemoval = new Dictionary<string, Dimension>();

			// ToList takes a snapshot, because entries are removed from hiddenDimensions inside
			// the loop.
			foreach (Dimension dimension in hiddenDimensions.ToList())
			{
				Dimension dimInArgs = newArgs.GetDimension(dimension);
				if (dimInArgs == null || dimInArgs.GetType() != dimension.GetType())
				{
					hiddenDimensionsForRemoval[dimension.UniqueName] = dimension;
					hiddenDimensions.Remove(dimension);
				}
				else
				{
					dimension.CopyFrom(dimInArgs);
				}
			}

			hiddenMembersInDimension = new MultiValueDictionary<Dimension, Member>();
			hiddenMembersByUniqueName.Clear();

			foreach (Member member in hiddenMembers.ToList())
			{
				// A member whose own reset fails is removed, which also keeps it out of the
				// rebuilt indexes.
				if (member.ResetNonPersistables(args))
				{
					if (hiddenDimensionsForRemoval.ContainsKey(member.Dimension.UniqueName))
					{
						hiddenMembers.Remove(member);
					}
					else
					{
						hiddenMembersInDimension.Add(member.Dimension, member);
						hiddenMembersByUniqueName[member.UniqueName] = member;
					}
				}
				else
				{
					hiddenMembers.Remove(member);
				}
			}

			return true;
		}

		#endregion		
		
		public override void Initialize(Report report, ISecurityInfo securityInfo)
		{
			base.Initialize(report, securityInfo); 
			
			if (!initialized)
			{
				OlapReport.Schema.AfterGetMembers.Add(GetMembers);
				OlapReport.Schema.AfterGetDimensions.Add(GetDimensions);

				initialized = true;
			}
		}

		public override void Dispose()
		{
			if (!disposed)
			{
				OlapReport.Schema.AfterGetMembers.Remove(GetMembers);
				OlapReport.Schema.AfterGetDimensions.Remove(GetDimensions);

				base.Dispose();
			}
		}

		#region Event Handlers

		private void GetDimensions(object sender, GetDimensionsEventArgs args)
		{
			foreach (Dimension dimension in hiddenDimensions)
			{
				// Removes the hidden dimensions in place from the list the schema is about to
				// return.
				args.Result.Remove(dimension);
			}
		}

		private void GetMembers(object sender, GetMembersEventArgs args)
		{
			// Only member queries on a dimension are filtered; queries on other element types pass
			// through unchanged.
			Dimension dimension = args.Element as Dimension;
			if (dimension != null)
			{
				bool isDataDimension = dimension is DataDimension;

				IEnumerable<Member> members = hiddenMembersInDimension[dimension];
				foreach (Member member in members)
				{
					if (isDataDimension)
					{
						// For data dimensions, matching is by CodeValue, so one hidden member
						// removes every result member with the same code. Other dimensions remove
						// the hidden members themselves.
						args.Result.Where(m => m.CodeValue == member.CodeValue).ToList().ForEach(m => args.Result.Remove(m));
					}
					else
					{
						members.ForEach(m => args.Result.Remove(m));						
					}
				}
			}
		}

		#endregion
	}
}
