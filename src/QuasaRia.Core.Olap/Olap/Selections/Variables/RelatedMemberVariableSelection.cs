using QuasaRia.Core.Collections;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Olap.Elements.Members.Scoped;
using QuasaRia.Core.Olap.Elements.Members.Scoped.Ranges;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports.Calculations;
using QuasaRia.Core.Olap.Reports.EventArgs;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Core.Serialization.Reports;
using QuasaRia.Core.Utilities;
using QuasaRia.Core.Validation;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace QuasaRia.Core.Olap.Selections.Variables
{
	/// <summary>
	/// A Selection of a <see cref="RelatedMemberDimension"/>
	/// </summary>
	[Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptIn)]
	[DebuggerDisplay("{DebuggerDisplay,nq}")]
	public class RelatedMemberVariableSelection : VariableSelection
	{
		/// <summary>
		/// Persisted through OptIn JSON serialization; after deserializing it is swapped for the
		/// catalog's own instance in ResetNonPersistables.
		/// </summary>
		[Newtonsoft.Json.JsonProperty]
		protected RelatedMemberDimension dimension;

		public override Dimension Dimension { get { return this.dimension; } }

		public override string DebuggerDisplay
		{
			get
			{
				return string.Format("{0} {1}: {2}", this.GetType().FullName, this.dimension.Caption, this.dimension.VariableMember.CodeValue);
			}
		}

		public Dimension RelatedDimension
		{
			get
			{
				return this.dimension.RelatedDimension;
			}
		}

		public RelatedMemberVariableSelection(RelatedMemberDimension dimension)
			: base(dimension)
		{
			Contract.RequiresNotNull(dimension, "dimension");
			this.dimension = dimension;
		}

		/// <summary>
		/// Updates the <see cref="RelatedMemberVariableMember"/> on the target <paramref name="report"/>
		/// </summary>
		/// <param name="report"></param>
		public override bool OnSelectionValueChanged(OlapReport report)
		{
			// The base handling runs first so its result is kept, then the report is told to
			// refresh only this selection's variable member.
			bool retVal = base.OnSelectionValueChanged(report);
			report.UpdateVariables(new[] { this.dimension.VariableMember });
			return retVal;
		}

		#region object overrides

		public override bool Equals(object obj)
		{
			if (obj == null || this.GetType() != obj.GetType())
				return false;

			RelatedMemberVariableSelection varSelection = obj as RelatedMemberVariableSelection;
			// Two selections are equal when they hold the same dimension, so the hash below is
			// built from the dimension alone to stay consistent.
			return this.dimension == varSelection.dimension;
		}

		public override int GetHashCode()
		{
			return HashCodeGenerator.Generate(new object[] { this.Dimension }, 1);
		}

		#endregion object overrides

		/// <summary>
		/// Does nothing.
		/// </summary>
		public override void Clear()
		{
		}
		/// <summary>
		/// This method always returns false
		/// </summary>
		/// <param name="tuple"></param>
		/// <param name="comparison"></param>
		/// <param name="missingDimensionHandling"></param>
		/// <returns></returns>
		public override bool ContainsMembers(TypedOlapTuple<Member> tuple, RelatedMemberVariableComparison comparison = RelatedMemberVariableComparison.EffectiveMember, MissingDimensionHandling missingDimensionHandling = MissingDimensionHandling.Optional)
		{
			// A related member variable selection never claims a tuple, whatever comparison or
			// missing-dimension handling is asked for.
			return false;
		}

		/// <summary>
		/// Updates the captions on <see cref="RelatedMemberDimension"/>
		/// </summary>
		/// <param name="args"></param>
		public override void UpdateCaptions(CaptionsChangedEventArgs args)
		{
			args.SetCaption(this.dimension);
		}

		/// <summary>
		/// Updates the variable values on the selection.
		/// </summary>
		/// <param name="variableMembers">All the variable members on the report.</param>
		/// <returns>True if any variable members were updated.</returns>
		public override bool UpdateVariableValues(IEnumerable<IVariableMember> variableMembers)
		{
			bool updated = false;
			foreach (var relatedVariable in variableMembers.OfType<RelatedMemberVariableMember>())
			{
				// Only the report variable that matches this selection's own variable member is
				// applied; any other related member variables are ignored.
				if (relatedVariable == this.dimension.VariableMember)
				{
					// The update call comes before "|| updated" so it still runs once an earlier
					// match has already set the flag.
					updated = this.dimension.VariableMember.UpdateVariableValue(relatedVariable) || updated;
				}
			}

			return updated;
		}

		/// <summary>
		/// Does not update anything for this selection and always returns true.
		/// </summary>
		/// <typeparam name="T">The type of dimensions we're updating - must be QuasaRia created (i.e.: implements IQuasaRiaCreated)</typeparam>
		/// <param name="dimensions">The dimensions we're updating with</param>
		public override bool UpdateQuasaRiaCreatedDimensions<T>(IEnumerable<T> dimensions)
		{
			return true;
		}

		/// <summary>
		/// Performs validation of the filter
		/// </summary>
		/// <returns></returns>
		public override IEnumerable<ValidationMessage> Validate()
		{
			return Enumerable.Empty<ValidationMessage>();
		}

		/// <summary>
		/// Reloads necessary information from a catalog (normally done directly after deserializing)
		/// </summary>
		/// <param name="args"></param>
		/// <returns></returns>
		public override bool ResetNonPersistables(Core.Serialization.Reports.ResetNonPersistablesEventArgs args)
		{
			bool retVal = base.ResetNonPersistables(args);

			// This cast throws if the arguments are not the OLAP kind, so this method only
			// supports OLAP reports.
			OlapResetNonPersistablesEventArgs olapArgs = (OlapResetNonPersistablesEventArgs)args;

			RelatedMemberDimension verifyDimension = olapArgs.GetDimension(this.dimension) as RelatedMemberDimension;
			if (verifyDimension == null)
			{
				// A missing dimension is reported as a validation message rather than thrown, and
				// the old dimension is kept.
				args.AddValidationMessage(string.Format("Cannot find dimension for selection: '{0}' in cube '{1}'.", this.dimension.Name, olapArgs.Report.CubeUniqueName));
				retVal = false;
			}
			else
			{
				if (olapArgs.PreserveVariableMembers)
				{
					// With PreserveVariableMembers set, the deserialized variable member is
					// re-pointed at the catalog's related dimension and then moved onto the
					// catalog dimension, so the saved value survives the swap below.
					this.dimension.VariableMember.Dimension = verifyDimension.RelatedDimension;

					if (this.dimension.VariableMember.EffectiveMember != null)
					{
						this.dimension.VariableMember.EffectiveMember.Dimension = verifyDimension.RelatedDimension;
					}

					verifyDimension.VariableMember = this.dimension.VariableMember;
				}
				// From here on the selection holds the catalog instance, not the deserialized one.
				this.dimension = verifyDimension;
			}

			return retVal;
		}

		/// <summary>
		/// Refreshes the selection from the <paramref name="report"/>'s corresponding SQM cube
		/// </summary>
		/// <param name="report"></param>
		public override void Refresh(OlapReport report)
		{
			VariableDimension match = report.PluginManager.Get<VariablesPlugin>().AllVariables().FirstOrDefault(d => d == this.dimension);

			// If no matching variable is found, the current dimension is kept unchanged.
			if (match != null)
				this.dimension = (RelatedMemberDimension) match;
		}

		public override string CacheKey()
		{
			// Negation is part of the key, so "Acct:NOT:X" and "Acct:X" are cached separately.
			string negateCacheKey = this.Negate ? "NOT:" : string.Empty;
			return this.dimension.Name + ":" + negateCacheKey + this.dimension.VariableMember.UniqueName;
		}

		public override string ToString()
		{
			string caption = string.IsNullOrEmpty(this.dimension.Caption) ? this.dimension.Name : this.dimension.Caption;
			string notString = this.Negate ? "Not " : string.Empty;

			return string.Format("{0}: {1}{2}", caption, notString, this.dimension.VariableMember.CodeValue);
		}

		/// <summary>
		/// Determines for each RMV selection whether it should be visible based on calculation member, selection or axis allowed column usage
		/// </summary>
		/// <param name="selectionsInReport"></param>
		/// <param name="report"></param>
		/// <returns></returns>
		public static IEnumerable<Tuple<RelatedMemberVariableSelection, bool>> GetRelatedMemberVariableSelectionVisibility(IEnumerable<ISelection> selectionsInReport, OlapReport report)
		{
			// Produces one (selection, visible) pair per related member variable selection, in the
			// order the selections are given.
			List<Tuple<RelatedMemberVariableSelection, bool>> tuples = new List<Tuple<RelatedMemberVariableSelection, bool>>();
			List<RelatedMemberVariableSelection> relatedMemberVarSelections = selectionsInReport.OfType<RelatedMemberVariableSelection>().ToList();

			//If there are no relatedMemberVarSelections, just return the empty collection to save time.
			if (!relatedMemberVarSelections.Any())
			{
				return tuples;
			}

			// Every related member variable in the cube is considered here, not only those with a
			// selection in the report.
			var allRelatedMemberVarMembersInCube = report.PluginManager.Get<VariablesPlugin>().AllVariables().OfType<RelatedMemberDimension>()
												.Select(d => d.VariableMember);
			UniqueList<RelatedMemberVariableMember> membersWhoseControllingMemberIsReferencedByCalcsOrRanges = new UniqueList<RelatedMemberVariableMember>();

			//Only check calcs if we have the calc plugin
			if (report.PluginManager.Exists<CalculationPlugin>())
			{
				List<CalculatedMember> allCalcs = new List<CalculatedMember>();

				foreach (SingleDimensionSelection dimensionSelection in selectionsInReport.OfType<SingleDimensionSelection>())
				{
					allCalcs.AddRange(dimensionSelection.SelectedMembers.OfType<CalculatedMember>());
				}

				UniqueList<Member> allMembersReferencedByCalcs = new UniqueList<Member>();
				allCalcs.ForEach(ac => allMembersReferencedByCalcs.AddRange(ac.RecursiveAllMembersMentionedInCalc()));

				foreach (var existingVariableMember in allRelatedMemberVarMembersInCube)
				{
					foreach (Member calcMember in allMembersReferencedByCalcs)
					{
						RelatedMemberVariableMember calcsMember = calcMember as RelatedMemberVariableMember;
						if ((object)calcsMember != null
							//If this is the member being used by a calc, add its controlling member to the collection
							&& calcsMember == existingVariableMember)
						{
							// The controlling member is stored, not the variable member itself, so
							// a selection is matched later when its variable member equals that
							// controlling member.
							membersWhoseControllingMemberIsReferencedByCalcsOrRanges.Add(existingVariableMember.GetControllingMember());
						}

						RangeMember rangeMember = calcMember as RangeMember;
						if ((object)rangeMember != null)
						{
							//If this is the member being used in a range, add its controlling member to the collection
							if (rangeMember.StartMember == existingVariableMember
								|| rangeMember.EndMember == existingVariableMember)
							{
								// A range counts when either its start or its end is this variable
								// member.
								membersWhoseControllingMemberIsReferencedByCalcsOrRanges.Add(existingVariableMember.GetControllingMember());
							}
						}
					}
				}
			}

			foreach (RelatedMemberVariableSelection relatedMemberSelection in relatedMemberVarSelections)
			{
				bool isVisible = false;

				RelatedMemberVariableMember relatedMemberVarMember = ((RelatedMemberDimension)relatedMemberSelection.Dimension).VariableMember;

				//First check if the selection overrides this related member variable
				ISelection overridingSelection = selectionsInReport.FirstOrDefault(s => s.Dimensions.Contains(relatedMemberSelection.RelatedDimension));
				if (overridingSelection != null)
				{
					TypedOlapTuple<Member> overridingSelectionTuple = new TypedOlapTuple<Member>(relatedMemberVarMember);
					// An exact comparison is used so that only a direct selection of the variable
					// member counts, not its effective member.
					isVisible = overridingSelection.ContainsMembers(overridingSelectionTuple, RelatedMemberVariableComparison.Exact);
				}

				//If its not overridden by a filter selection, check if it is used in Calc(s) (or Ranges in Calc(s))
				//NOTE: this is not restricted to the Calc axis, because the calc could be used later in subsequent analysis
				isVisible = isVisible || membersWhoseControllingMemberIsReferencedByCalcsOrRanges.Contains(relatedMemberVarMember);

				//If its not overridded by a filter selection, or otherwise used in a calc, check if it is allowed by an axis
				isVisible = isVisible || report.AcrossAxis.AllowedColumns.ReferencesMember(relatedMemberVarMember);

				tuples.Add(Tuple.Create(relatedMemberSelection, isVisible));
			}
			return tuples;
		}
	}
}
