using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Excel.AddIn.ViewModels;
using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json;

namespace QuasaRia.Excel.AddIn.Models.LinkedFilters
{
	/// <summary>
	/// A group of report filters, each identified by worksheet and dimension, that are kept in
	/// sync.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class LinkedFilterSet : ICloneable
	{
		[JsonProperty]
		private List<LinkedFilterIdentifier> linkedFilters = new List<LinkedFilterIdentifier>();

		[JsonProperty]
		private string name;

		/// <summary>
		/// Gets or sets the name of the Linked Filter Set.
		/// </summary>
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		/// <summary>
		/// Gets all the filters in this set.
		/// </summary>
		public IEnumerable<LinkedFilterIdentifier> LinkedFilters
		{
			get { return linkedFilters; }
		}

		/// <summary>
		/// Adds a filter to this set.
		/// </summary>
		/// <returns>True if added, false if already there.</returns>
		public bool AddFilter(ExcelReportViewModel excelReportViewModel, ISelection selection)
		{
			// Uses the first dimension of the selection; a selection with no dimensions throws
			// here.
			LinkedFilterIdentifier linkedFilterIdentifier = new LinkedFilterIdentifier
			{
				Worksheet = excelReportViewModel.Worksheet.Resource,
				DimensionUniqueName = selection.Dimensions.FirstOrDefault().UniqueName
			};
			return AddFilter(linkedFilterIdentifier);
		}

		/// <summary>
		/// Adds a filter to this set.
		/// </summary>
		/// <returns>True if added, false if already there.</returns>
		public bool AddFilter(LinkedFilterIdentifier linkedFilterIdentifier)
		{
			bool added = false;
			// Identity is worksheet reference plus dimension name, so the same dimension on
			// another sheet is a separate entry.
			if (!linkedFilters.Exists(lf => lf.Worksheet == linkedFilterIdentifier.Worksheet && lf.DimensionUniqueName == linkedFilterIdentifier.DimensionUniqueName))
			{
				linkedFilters.Add(linkedFilterIdentifier);
				added = true;
			}
			return added;
		}


		/// <summary>
		/// Removes a filter from this set.
		/// </summary>
		public bool RemoveFilter(ExcelReportViewModel excelReportViewModel, ISelection selection)
		{
			LinkedFilterIdentifier linkedFilterIdentifier = new LinkedFilterIdentifier
			{
				Worksheet = excelReportViewModel.Worksheet.Resource,
				DimensionUniqueName = selection.Dimensions.FirstOrDefault().UniqueName
			};
			return RemoveFilter(linkedFilterIdentifier);
		}

		/// <summary>
		/// Removes a filter from this set.
		/// </summary>
		public bool RemoveFilter(LinkedFilterIdentifier linkedFilterIdentifier)
		{
			// Removes every entry matching worksheet and dimension, and returns true if any was
			// removed.
			return linkedFilters.RemoveAll(lf => lf.Worksheet == linkedFilterIdentifier.Worksheet && lf.DimensionUniqueName == linkedFilterIdentifier.DimensionUniqueName) > 0;
		}

		/// <summary>
		/// Removes all filters for the given excel worksheet.
		/// </summary>
		public bool RemoveFiltersForWorksheet(ExcelReportViewModel excelReportViewModel)
		{
			// Compares live worksheet references, not names.
			return linkedFilters.RemoveAll(lf => lf.Worksheet == excelReportViewModel.Worksheet.Resource) > 0;
		}

		/// <summary>
		/// Removes all filters not appearing in the provided worksheetnames.
		/// </summary>
		public bool RemoveFiltersNotForWorksheets(List<string> worksheetNames)
		{
			// Compares by name, so entries whose sheet was renamed or deleted are dropped.
			return linkedFilters.RemoveAll(lf => !worksheetNames.Contains(lf.WorksheetName)) > 0;
		}

		/// <summary>
		/// Finds all the other linked filters with the same report ids as this one, but different dimensions.
		/// 
		/// NOTE: This explicitly excludes the current dimension and report.
		/// </summary>
		/// <param name="excelReportViewModel">The excel report this filter was from.</param>
		/// <param name="selection">The selection for the report.</param>
		public IEnumerable<LinkedFilterIdentifier> FindLinkedFiltersFor(ExcelReportViewModel excelReportViewModel, ISelection selection)
		{
			LinkedFilterIdentifier linkedFilterIdentifier = new LinkedFilterIdentifier
			{
				Worksheet = excelReportViewModel.Worksheet.Resource,
				DimensionUniqueName = selection.Dimensions.FirstOrDefault().UniqueName
			};
			return FindLinkedFiltersFor(linkedFilterIdentifier);
		}

		/// <summary>
		/// Rebinds each identifier to its live sheet by saved name, and removes entries whose sheet
		/// is not in the workbook. The cache is shared across sets so each sheet is looked up once.
		/// </summary>
		public void PopulateWorksheetReferences(Workbook workbook, Dictionary<string, Worksheet> worksheetCache)
		{
			List<LinkedFilterIdentifier> brokenToRemove = new List<LinkedFilterIdentifier>();
			foreach (LinkedFilterIdentifier linkedFilterIdentifier in linkedFilters)
			{
				string worksheetName = linkedFilterIdentifier.WorksheetName;
				Worksheet cachedWorksheet;
				if (worksheetCache.TryGetValue(worksheetName, out cachedWorksheet))
				{
					linkedFilterIdentifier.Worksheet = cachedWorksheet;
				}
				else
				{
					Worksheet foundWorksheet = Helpers.WorkbookUtils.GetWorksheet(worksheetName, workbook);
					if (foundWorksheet != null)
					{
						worksheetCache[worksheetName] = foundWorksheet;
						linkedFilterIdentifier.Worksheet = foundWorksheet;
					}
					else
					{
						//Couldn't find worksheet in new workbook, remove this linked filter as it doesn't make sense here.
						brokenToRemove.Add(linkedFilterIdentifier);
					}
				}
			}
			// Removal waits until after the loop because the list cannot change while it is being
			// enumerated.
			linkedFilters.RemoveAll(lf => brokenToRemove.Contains(lf));
		}

		public IEnumerable<LinkedFilterIdentifier> FindLinkedFiltersFor(LinkedFilterIdentifier linkedFilterIdentifier)
		{
			IEnumerable<LinkedFilterIdentifier> otherLinkedFilters;
			// Returns nothing unless the given filter is itself a member of this set.
			if (linkedFilters.Exists(lf => lf.Worksheet == linkedFilterIdentifier.Worksheet && lf.DimensionUniqueName == linkedFilterIdentifier.DimensionUniqueName))
			{
				//Found the identifier, return all the other ones it's linked to.
				otherLinkedFilters = linkedFilters.Where(lf => lf.Worksheet != linkedFilterIdentifier.Worksheet || lf.DimensionUniqueName != linkedFilterIdentifier.DimensionUniqueName);
			}
			else
			{
				//Didn't find the linked filter identifier, return nothing.
				otherLinkedFilters = Enumerable.Empty<LinkedFilterIdentifier>();
			}
			return otherLinkedFilters;
		}

		#region ICloneable Members

		public object Clone()
		{
			LinkedFilterSet clonedLinkedFilterSet = new LinkedFilterSet();
			clonedLinkedFilterSet.Name = Name;
			foreach (LinkedFilterIdentifier linkedFilterIdentifier in linkedFilters)
			{
				// AddFilter drops duplicates, so a set holding repeats clones to fewer entries.
				clonedLinkedFilterSet.AddFilter((LinkedFilterIdentifier)linkedFilterIdentifier.Clone());
			}
			return clonedLinkedFilterSet;
		}

		#endregion
	}
}
