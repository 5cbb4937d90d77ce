/*
 * Defines a label member whose caption is its own stored string, not a value evaluated from its
 * code, and which never contains another member. A deserialized instance without the upgrade flag
 * is migrated on its first reset. The old code value becomes the caption, and the code becomes a
 * name built from the unique name.
 */
namespace QuasaRia.Core.Olap.Elements.Members
{
	using Core.Data;

	using Newtonsoft.Json;

	using Core.Reports.Olap.Captions;

	using Core.Serialization.Reports;

	using Variables;

	[JsonObject(MemberSerialization.OptIn)]
	public class LabelMember: Member
	{
		// Ex: "Units Sold"
		[JsonProperty]
		private string caption;

		/// <summary>
		/// If original report was loaded prior to 3.0 version when labels were moved to a dimension from a measure
		/// the caption property did not exist.
		/// </summary>
		[JsonProperty]
		private bool codeValueUpgraded;

		public string Caption
		{
			get => caption;
			set => caption = value;
		}

		public override bool CanOverrideCaptionInMemberCaptionsScreen => false;

		public LabelMember()
		{
			codeValueUpgraded = true;
		}

		/// <summary>
		/// Json.NET builds instances through this constructor, so a saved object lacking
		/// codeValueUpgraded gets false and is migrated later. The parameterless constructor marks
		/// new labels as already upgraded.
		/// </summary>
		[JsonConstructor]
		public LabelMember(bool codeValueUpgraded = false)
		{
			this.codeValueUpgraded = codeValueUpgraded;
		}


		public override bool Contains(Member member, RelatedMemberVariableComparison comparison = RelatedMemberVariableComparison.EffectiveMember)
		{
			return false;
		}

		public override Variant EvaluateMemberCaption(MemberCaption memberCaption)
		{
			return new Variant(Caption);
		}

		public override bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
		{
			bool reset = base.ResetNonPersistables(args);

			if (!codeValueUpgraded)
			{
#pragma warning disable CS0618 // Type or member is obsolete
				// The caption must be read from the old code value before codeValue is overwritten
				// on the next line. Setting the flag afterwards keeps the migration from running a
				// second time.
				caption     = codeValue.GetValueAsString();
#pragma warning restore CS0618 // Type or member is obsolete
				codeValue   = new Variant(NameUtils.ToName(UniqueName));
				codeValueUpgraded = true;
			}

			return reset;
		}
	}
}
