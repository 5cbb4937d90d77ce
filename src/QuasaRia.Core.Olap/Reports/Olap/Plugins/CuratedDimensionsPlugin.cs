/*
 * Keeps a report's list of curated dimensions and measures, the ones offered to the user, as a
 * catalog set per cube plus the user's additions and removals to it. Initialize rebuilds the
 * catalog lists from the cube; Add, Remove and Clear change only the user lists; the public
 * properties combine the three. Only the user lists are serialized. After the report is rebuilt,
 * PostResetNonPersistables points them at the new report's objects. OutputAsXML writes the
 * combined set and the pending changes as catalog-style XML, and a caption handler registered in
 * Initialize and removed in Dispose keeps captions in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

using QuasaRia.Core.Collections;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Cubes;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Dimensions.Lookups;
using QuasaRia.Core.Olap.Elements.Members.Data;
using QuasaRia.Core.Olap.Reports.EventArgs;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.Serialization.Reports;
using QuasaRia.Core.IoC;

namespace QuasaRia.Core.Reports.Olap.Plugins
{
	/// <summary>
	/// Only the fields marked JsonProperty are serialized, so the catalog lists must be rebuilt by
	/// Initialize after loading.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	/// <summary>
	/// Plugin that allows user to hook into report, modifying it's behaviour.
	/// </summary>
	public class CuratedDimensionsPlugin : OlapPlugin
	{
		/// <summary>
		/// Catalog set plus user additions, minus user removals; for example, catalog {A, B}, added
		/// {C} and removed {B} gives A, C. The sequence is lazy and is recomputed on each read.
		/// </summary>
		public IEnumerable<Dimension> CuratedDimensions
		{
			get { return curatedDimensionsByFC.Union(userAddedCuratedDimensions).Except(userRemovedCuratedDimensions); }
		}

		/// <summary>
		/// Same combination as CuratedDimensions, applied to the measure lists.
		/// </summary>
		public IEnumerable<MeasureMember> CuratedMeasures
		{
			get { return curatedMeasuresByFC.Union(userAddedCuratedMeasures).Except(userRemovedCuratedMeasures); }
		}

		/// <summary>
		/// Evaluates the full Union and Except up to the first element on each call.
		/// </summary>
		public bool HasCuratedDimensions
		{
			get { return CuratedDimensions.Any(); }
		}

		public bool HasCuratedMeasures
		{
			get { return CuratedMeasures.Any(); }
		}

		/// <summary>
		/// Catalog lists, filled by Initialize and replaced whole on each call; they are not
		/// serialized.
		/// </summary>
		UniqueList<Dimension> curatedDimensionsByFC = new UniqueList<Dimension>();
		UniqueList<MeasureMember> curatedMeasuresByFC = new UniqueList<MeasureMember>();

		/// <summary>
		/// User additions: items added that were not already in the catalog list when Add ran.
		/// </summary>
		[JsonProperty]
		UniqueList<Dimension> userAddedCuratedDimensions = new UniqueList<Dimension>();
		/// <summary>
		/// User removals: catalog items that the user has taken out, applied through Except in
		/// CuratedDimensions.
		/// </summary>
		[JsonProperty]
		UniqueList<Dimension> userRemovedCuratedDimensions = new UniqueList<Dimension>();

		[JsonProperty]
		UniqueList<MeasureMember> userAddedCuratedMeasures = new UniqueList<MeasureMember>();
		[JsonProperty]
		UniqueList<MeasureMember> userRemovedCuratedMeasures = new UniqueList<MeasureMember>();

		/// <param name="report">The report that this plugin is registered on.</param>
		public CuratedDimensionsPlugin(OlapReport report, ISecurityInfo securityInfo) : base(report, securityInfo)
		{
			// Choose default dimensions.
			if (!CuratedDimensions.Any())
			{
				// On this path the catalog lists are still empty, so every Add below places the
				// item in the user-added lists.
				foreach (Dimension dim in report.DimensionsInUse)
				{
					// Other dimension types in use, including the measures dimension, are not
					// offered by default.
					if (dim is DataDimension || dim is AttributeDimension || dim is LookupDimension)
					{
						Add(dim);
					}
				}
			}

			// Every member of the measures dimension becomes curated by default, unless the report
			// has no measures dimension.
			if (!CuratedMeasures.Any() && report.MeasuresDimension != null)
			{
				foreach (MeasureMember mem in report.MeasuresDimension.Members)
				{
					Add(mem);
				}
			}

		}

		/// <summary>
		/// Parameterless form used when the plugin is created without a report; Initialize supplies
		/// the report later.
		/// </summary>
		public CuratedDimensionsPlugin() : base()
		{
		}

		/// <summary>
		/// Rebuilds the catalog lists from the cube that the report names and subscribes to caption
		/// changes. The user lists are left unchanged.
		/// </summary>
		public override void Initialize(Report report, ISecurityInfo securityInfo)
		{
			base.Initialize(report, securityInfo);
			Cube cube = this.OlapReport.Schema.GetCube(this.OlapReport.CubeUniqueName);

			// Dimensions are resolved before measures, but neither step reads the other's list.
			InitializeCuratedDimensions(cube);
			InitializeCuratedMeasures(cube);

			// hook into report caption changed event
			this.OlapReport.CaptionsChanged.Add(OnCaptionsChanged);
		}

		/// <summary>
		/// A catalog measure is kept only if the report's measures dimension has a member with that
		/// code and group; otherwise it is logged at debug level and skipped.
		/// </summary>
		private  void InitializeCuratedMeasures(Cube cube)
		{
			ILogger<CuratedDimensionsPlugin> logger = IocContainer.Instance.Get<ILogger<CuratedDimensionsPlugin>>();

			// Create CuratedMeasure collection - a subset of the Measure dimension's Members
			curatedMeasuresByFC = new UniqueList<MeasureMember>();

			// Populate list with curated measures defined in catalog.
			foreach (string measureGroupName in cube.GetCuratedMeasureGroupNames())
			{
				foreach (string measureName in cube.GetCuratedMeasuresForMeasureGroup(measureGroupName))
				{
					// Matches on both the code value's string form and the measure group. For
					// example, group "Sales" with measure "Qty" finds the member whose CodeValue
					// prints as "Qty" and whose MeasureGroupName is "Sales".
					MeasureMember curatedMeasure = this.OlapReport.MeasuresDimension.Members.FirstOrDefault(m => m.CodeValue.ToString() == measureName && m.MeasureGroupName == measureGroupName);
					if (curatedMeasure != null)
					{
						curatedMeasuresByFC.Add(curatedMeasure);
					}
					else
					{
						logger.LogDebug("Curated Measure defined in catalog doesn't exist, MeasureGroup: " + measureGroupName + " Measure: " + measureName);
					}
				}
			}
		}

		/// <summary>
		/// Collects plain curated dimensions first, then curated attributes grouped under their
		/// parent dimensions. Names that cannot be resolved are logged and skipped, not thrown.
		/// </summary>
		private  void InitializeCuratedDimensions(Cube cube)
		{
			ILogger<CuratedDimensionsPlugin> logger = IocContainer.Instance.Get<ILogger<CuratedDimensionsPlugin>>();
			string cubeUname = this.OlapReport.CubeUniqueName;

			// Create CuratedDimension collection - a subset of the Cube.Dimensions collection
			curatedDimensionsByFC = new UniqueList<Dimension>();

			// Populate list with curated dimensions defined in catalog.
			foreach (string curatedDimName in cube.GetCuratedDimensions())
			{
				// Resolved through the schema by cube unique name. A null result is logged and
				// skipped.
				Dimension curatedDim = this.OlapReport.Schema.GetDimension(cubeUname, curatedDimName);
				if (curatedDim != null)
				{
					curatedDimensionsByFC.Add(curatedDim);
				}
				else
				{
					logger.LogDebug("Curated Dimension defined in catalog cube " + cubeUname + " doesn't exist: " + curatedDimName);
				}
			}

			#region Populate list with curated attributes defined in catalog under their parent dimension.
			// The is-test is also false when the lookup returns null, so a missing parent and a
			// parent without attributes both reach the same log message.
			foreach (string parentDimName in cube.GetCuratedAttributeDimensionNames())
			{
				Dimension parentDim = this.OlapReport.Schema.GetDimension(cubeUname, parentDimName);
				if (parentDim is IHasAttributes)
				{
					foreach (string attribName in cube.GetCuratedAttributesForDimension(parentDimName))
					{
						// Whitespace is stripped from the attribute's name but not from the
						// catalog name, so an attribute named "Order Date" matches the catalog
						// entry "OrderDate".
						AttributeDimension attribDim = ((IHasAttributes)parentDim).Attributes.FirstOrDefault(a => a.Name.RemoveAllWhitespace() == attribName);
						if (attribDim != null)
						{
							curatedDimensionsByFC.Add(attribDim);
						}
						else
						{
							logger.LogDebug("Curated Attribute Dimension defined in catalog cube " + cubeUname + " doesn't exist: " + attribName);
						}
					}
				}
				else
				{
					logger.LogDebug("Curated Dimension for Attributes, defined in catalog cube " + cubeUname + " doesn't exist: " + parentDimName);
				}
			} 
			#endregion
		}

		/// <summary>
		/// The handler is removed before base disposal, and the disposed guard keeps a second call
		/// from touching the report.
		/// </summary>
		public override void Dispose()
		{
			if (!this.disposed)
			{
				this.OlapReport.CaptionsChanged.Remove(OnCaptionsChanged);
				base.Dispose();
			}
		}

		/// <summary>
		/// Cancels an earlier removal, then records the dimension as a user addition only if the
		/// catalog does not already hold it. For example, removing and then re-adding catalog
		/// dimension B just clears the removal.
		/// </summary>
		public void Add(Dimension dimension)
		{
			Contract.RequiresNotNull(dimension, "dimension");
			if (userRemovedCuratedDimensions.Contains(dimension))
			{
				userRemovedCuratedDimensions.Remove(dimension);
			}

			if (!curatedDimensionsByFC.Contains(dimension))
			{
				userAddedCuratedDimensions.Add(dimension);
			}
		}

		/// <summary>
		/// Same rules as Add(Dimension), applied to the measure lists.
		/// </summary>
		public void Add(MeasureMember member)
		{
			Contract.RequiresNotNull(member, "member");

			if (userRemovedCuratedMeasures.Contains(member))
			{
				userRemovedCuratedMeasures.Remove(member);
			}

			if (!curatedMeasuresByFC.Contains(member))
			{
				userAddedCuratedMeasures.Add(member);
			}
		}

		/// <summary>
		/// Undoes a user addition and, if the dimension is in the catalog, records a removal. A
		/// dimension in neither list is ignored.
		/// </summary>
		public void Remove(Dimension dimension)
		{
			Contract.RequiresNotNull(dimension, "dimension");

			// Remove newly added dimension
			if (userAddedCuratedDimensions.Contains(dimension))
			{
				userAddedCuratedDimensions.Remove(dimension);
			}
			
			// Mark previously selected dimension for removal.
			if (curatedDimensionsByFC.Contains(dimension))
			{
				// Catalog items cannot be deleted from the catalog list itself, because Initialize
				// would rebuild it; the removal list hides them instead.
				userRemovedCuratedDimensions.Add(dimension);
			}
		}

		/// <summary>
		/// Removes every dimension whose runtime type is dimensionType or derives from it. For
		/// example, typeof(AttributeDimension) takes out all attribute dimensions, whether the user
		/// added them or the catalog holds them.
		/// </summary>
		public void Remove(Type dimensionType)
		{
			// The ToList calls copy the matches before ForEach runs, so the list being filtered is
			// not changed while it is enumerated.
			Contract.RequiresNotNull(dimensionType, "dimensionType");

			// Remove newly added dimension
			userAddedCuratedDimensions.Where(d => dimensionType.IsAssignableFrom(d.GetType())).ToList().ForEach(d => userAddedCuratedDimensions.Remove(d));
			
			// Mark previously selected dimension for removal.
			curatedDimensionsByFC.Where(d => dimensionType.IsAssignableFrom(d.GetType())).ToList().ForEach(d => userRemovedCuratedDimensions.Add(d));
		}

		/// <summary>
		/// Same rules as Remove(Dimension), applied to the measure lists.
		/// </summary>
		public void Remove(MeasureMember member)
		{
			Contract.RequiresNotNull(member, "member");

			// Remove newly added measure
			if (userAddedCuratedMeasures.Contains(member))
			{
				userAddedCuratedMeasures.Remove(member);
			}
			
			// Mark previously selected measure for removal.
			if (curatedMeasuresByFC.Contains(member))
			{
				userRemovedCuratedMeasures.Add(member);
			}
		}

		/// <summary>
		/// Only the user lists are emptied, so the curated set falls back to exactly the catalog
		/// set.
		/// </summary>
		public void Clear()
		{
			userAddedCuratedDimensions.Clear();
			userRemovedCuratedDimensions.Clear();

			userAddedCuratedMeasures.Clear();
			userRemovedCuratedMeasures.Clear();
		}

		/// <summary>
		/// Make sure this object has all refences to Reports elements from this new Report.
		/// </summary>
		/// <param name="args"></param>
		/// <returns>success</returns>
		public bool PostResetNonPersistables(ResetNonPersistablesEventArgs args)
		{
			// Base handling runs first, then the user lists are rebuilt against the new report.
			ResetNonPersistables(args);

			// Throws InvalidCastException if the arguments are not the OLAP subtype.
			OlapResetNonPersistablesEventArgs olapArgs = (OlapResetNonPersistablesEventArgs) args;

			// Each refresh maps the entries to the new report's objects and drops any entry that
			// can no longer be found.
			userAddedCuratedDimensions = RefreshDimensionList(userAddedCuratedDimensions, true, olapArgs);

			userRemovedCuratedDimensions = RefreshDimensionList(userRemovedCuratedDimensions, false, olapArgs);

			userAddedCuratedMeasures = RefreshMeasureList(userAddedCuratedMeasures, true, olapArgs);

			userRemovedCuratedMeasures = RefreshMeasureList(userRemovedCuratedMeasures, false, olapArgs);

			return true;
		}

		/// <summary>
		/// The combined set is written as live elements, and the pending additions and removals
		/// follow inside XML comments. Measures are grouped by measure group in the same way that
		/// attributes are grouped by parent dimension.
		/// </summary>
		public string OutputAsXML(string cubeUniqueName)
		{
			StringBuilder sb = new StringBuilder();
			string commentSection = string.Empty;

			sb.AppendLine("<!-- Curated dimensions for cube: " + cubeUniqueName + " -->");

			sb.AppendLine("<CuratedDimensions>");
			sb.Append(OutputDimListSection(this.CuratedDimensions));
			commentSection = OutputDimListSection(this.userAddedCuratedDimensions);
			if (commentSection.Length > 0)
			{
				sb.AppendLine("\t<!-- New dim additions to those previously defined");
				sb.Append(commentSection);
				sb.AppendLine("\t-->");
			}
			// asComment drops the element tags so that the names can sit inside an XML comment.
			commentSection = OutputDimListSection(this.userRemovedCuratedDimensions, true);
			if (commentSection.Length > 0)
			{
				sb.AppendLine("\t<!-- Previously defined dims to be removed");
				sb.Append(commentSection);
				sb.AppendLine("\t-->");
			}
			// This attribute section reads the catalog list, not the combined set, so user changes
			// to attributes appear only in the comment sections below.
			sb.Append(OutputAttributeDimSection(this.curatedDimensionsByFC));
			commentSection = OutputAttributeDimSection(this.userAddedCuratedDimensions);
			if (commentSection.Length > 0)
			{
				sb.AppendLine("\t<!-- New attrib dim additions to those previously defined");
				sb.Append(commentSection);
				sb.AppendLine("\t-->");
			}
			commentSection = OutputAttributeDimSection(this.userRemovedCuratedDimensions, true);
			if (commentSection.Length > 0)
			{
				sb.AppendLine("\t<!-- Previously defined attrib dims to be removed");
				sb.Append(commentSection);
				sb.AppendLine("\t-->");
			}
			sb.AppendLine("</CuratedDimensions>");

			sb.AppendLine("<CuratedMeasures>");
			sb.Append(OutputMeasureListSection(this.CuratedMeasures));
			commentSection = OutputMeasureListSection(this.userAddedCuratedMeasures);
			if (commentSection.Length > 0)
			{
				sb.AppendLine("\t<!-- New measure additions to those previously defined");
				sb.Append(commentSection);
				sb.AppendLine("\t-->");
			}
			commentSection = OutputMeasureListSection(this.userRemovedCuratedMeasures, true);
			if (commentSection.Length > 0)
			{
				sb.AppendLine("\t<!-- Previously defined measures to be removed");
				sb.Append(commentSection);
				sb.AppendLine("\t-->");
			}
			sb.AppendLine("</CuratedMeasures>");

			return sb.ToString();
		}

		/// <summary>
		/// Writes only data and lookup dimensions, as one comma-separated line of names; attribute
		/// dimensions go to OutputAttributeDimSection. For example, Time and Region give "\t\tTime,
		/// Region". It returns an empty string when none match, which callers use to skip a
		/// section.
		/// </summary>
		private string OutputDimListSection(IEnumerable<Dimension> dims, bool asComment = false)
		{
			StringBuilder sbDims = new StringBuilder();

			// Deferred query, evaluated once by Any and again by the Join.
			IEnumerable<Dimension> dataAndLookupDims = dims.Where(d => d is DataDimension || d is LookupDimension);
			if (dataAndLookupDims.Any())
			{
				if (!asComment)
				{
					sbDims.AppendLine("\t<DimensionList>");
				}
				sbDims.AppendLine("\t\t" + String.Join(", ",dataAndLookupDims.Select(dd => dd.Name)));
				if (!asComment)
				{
					sbDims.AppendLine("\t</DimensionList>");
				}
			}

			return sbDims.ToString();
		}

		/// <summary>
		/// Emits one list per distinct parent dimension name, sorted, each holding that parent's
		/// attribute names.
		/// </summary>
		private string OutputAttributeDimSection(IEnumerable<Dimension> dims, bool asComment = false)
		{
			StringBuilder sbAttribDims = new StringBuilder();
			IEnumerable<AttributeDimension> attribDims = dims.OfType<AttributeDimension>();
			// In comment mode, each group is introduced by a plain text marker line instead of an
			// element tag.
			foreach (string parentDim in attribDims.Select(ad => ad.ParentDimension.Name).Distinct().OrderBy(n => n))
			{
				if (!asComment)
				{
					sbAttribDims.AppendLine("\t<DimensionAttributeList dimension=\"" + parentDim + "\">");
				}
				else
				{
					sbAttribDims.AppendLine("\t-- In section parent dimension:\"" + parentDim + "\" --");
				}
				sbAttribDims.AppendLine("\t\t" + String.Join(", ", attribDims.Where(ad => ad.ParentDimension.Name == parentDim).Select(ad => ad.Name)));
				if (!asComment)
				{
					sbAttribDims.AppendLine("\t</DimensionAttributeList>");
				}
			}
			return sbAttribDims.ToString();
		}

		/// <summary>
		/// Groups measures by measure group name, sorted, and lists each measure's code value as a
		/// comma-separated line.
		/// </summary>
		private string OutputMeasureListSection(IEnumerable<MeasureMember> measureMems, bool asComment = false)
		{
			StringBuilder sbMems = new StringBuilder();
			foreach (string measureGroup in measureMems.Select(mm => mm.MeasureGroupName).Distinct().OrderBy(n => n))
			{
				if (!asComment)
				{
					sbMems.AppendLine("\t<MeasureGroupMeasureList measureGroup=\"" + measureGroup + "\">");
				}
				else
				{
					sbMems.AppendLine("\t-- In section measureGroup:\"" + measureGroup + "\" --");
				}
				sbMems.AppendLine("\t\t" + String.Join(", ", measureMems.Where(mm => mm.MeasureGroupName == measureGroup).Select(mm => mm.CodeValue.ToString())));
				if (!asComment)
				{
					sbMems.AppendLine("\t</MeasureGroupMeasureList>");
				}
			}
			return sbMems.ToString();
		}

		/// <summary>
		/// The adding flag selects the filter. An added entry is kept only if it is not in the
		/// catalog list, and a removed entry only if it is, so entries that no longer change the
		/// result are dropped.
		/// </summary>
		private UniqueList<Dimension> RefreshDimensionList(IEnumerable<Dimension> dimensionList, bool adding, OlapResetNonPersistablesEventArgs olapArgs)
		{
			UniqueList<Dimension> updatedDimensionList = new UniqueList<Dimension>();

			foreach(Dimension singleDim in dimensionList)
			{
				// The event arguments map the old dimension to the new report's instance; null
				// means it no longer exists there.
				Dimension newlyCreatedDim = olapArgs.GetDimension(singleDim);

				// Make sure we found it
				if (newlyCreatedDim != null)
				{
					// If we're adding and it's not a member of the &Curated collection OR we're removing and it IS a member of the &Curated collection
					if (adding && !curatedDimensionsByFC.Contains(newlyCreatedDim) || !adding && curatedDimensionsByFC.Contains(newlyCreatedDim))
					{
						// Update the reference
						updatedDimensionList.Add(newlyCreatedDim);
					}
				}
			}

			return updatedDimensionList;
		}

		/// <summary>
		/// Same filtering as RefreshDimensionList, but the new instance is looked up among the new
		/// report's measure members.
		/// </summary>
		private UniqueList<MeasureMember> RefreshMeasureList(IEnumerable<MeasureMember> measureList, bool adding, OlapResetNonPersistablesEventArgs olapArgs)
		{
			UniqueList<MeasureMember> updatedMeasureList = new UniqueList<MeasureMember>();

			foreach(MeasureMember singleMeasure in measureList)
			{
				// Matches with the == operator against the old member.
				MeasureMember newlyCreatedMeasure = olapArgs.Report.MeasuresDimension.Members.FirstOrDefault(m => m == singleMeasure);

				// Make sure we found it
				if (newlyCreatedMeasure != null)
				{
					// If we're adding and it's not a member of the &Curated collection OR we're removing and it IS a member of the &Curated collection
					if (adding && !curatedMeasuresByFC.Contains(newlyCreatedMeasure) || !adding && curatedMeasuresByFC.Contains(newlyCreatedMeasure))
					{
						// Update the reference
						updatedMeasureList.Add(newlyCreatedMeasure);
					}
				}
			}

			return updatedMeasureList;
		}

		#region Caption synchronization

		/// <summary>
		/// For each curated element that appears among the changed keys, copies the changed key's
		/// caption onto the curated element. Both user-added and catalog items are covered, and
		/// removed ones are skipped.
		/// </summary>
		private void OnCaptionsChanged(object sender, CaptionsChangedEventArgs args)
		{
			// Locate the CuratedDimensions that have new captions
			IEnumerable<Dimension> changedElements = args.ChangedElements.Keys.OfType<Dimension>();
			foreach (Dimension curatedDimension in CuratedDimensions)
			{
				// Matches with ==, so the caption is copied from the changed key onto the element
				// held in the curated set.
				Dimension dim = changedElements.FirstOrDefault(cd => cd == curatedDimension);
				if (dim != null)
				{
					// update the caption
					curatedDimension.Caption = dim.Caption;
				}
			}

			// Locate the CuratedMeasures that have new captions
			IEnumerable<MeasureMember> changedMeasureElements = args.ChangedElements.Keys.OfType<MeasureMember>();
			foreach (MeasureMember curatedMeasure in CuratedMeasures)
			{
				MeasureMember measure = changedMeasureElements.FirstOrDefault(cd => cd == curatedMeasure);
				if (measure != null)
				{
					// update the caption
					curatedMeasure.Caption = measure.Caption;
				}
			}
		}

		#endregion

	}
}
