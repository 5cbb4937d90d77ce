using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Excel.AddIn.ViewModels;
using Newtonsoft.Json;

namespace QuasaRia.Excel.AddIn.Models.LinkedFilters
{
    /// <summary>
    /// All linked filter sets of a workbook; a set with fewer than two filters is pruned after each
    /// bulk removal.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class LinkedFilterSets : IEnumerable<LinkedFilterSet>, ICloneable
    {
        [JsonProperty]
        private List<LinkedFilterSet> linkedFilterSets = new List<LinkedFilterSet>();
		#region IEnumerable Members

		public IEnumerator<LinkedFilterSet> GetEnumerator()
		{
			return linkedFilterSets.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return linkedFilterSets.GetEnumerator();
		}

		#endregion

		public void Add(LinkedFilterSet linkedFilterSet)
		{
			linkedFilterSets.Add(linkedFilterSet);
		}

		public bool Remove(LinkedFilterSet linkedFilterSet)
		{
			return linkedFilterSets.Remove(linkedFilterSet);
		}

		/// <summary>
		/// Gets any other filters that are linked #to the same report# as the one provided, including but not
		/// limited to for the same dimension (in a slightly different report).
		/// 
		/// NOTE: You must subsequently check that the returned linked filters' dimensions differ from the current dimension,
		/// otherwise you'll modify the current report.
		/// </summary>
		public IEnumerable<LinkedFilterIdentifier> FindLinkedFiltersFor(ExcelReportViewModel excelReportViewModel, ISelection selection)
		{
			IEnumerable<LinkedFilterIdentifier> linkedFilters = Enumerable.Empty<LinkedFilterIdentifier>();
			// Empty when there are no sets; each set returns results only if it contains the
			// filter.
			if (linkedFilterSets.Any())
			{
				// A filter in several sets can appear more than once in the result.
				linkedFilters = linkedFilterSets.SelectMany(lfs => lfs.FindLinkedFiltersFor(excelReportViewModel, selection));
			}

			return linkedFilters;
		}

		#region ICloneable Members

		public object Clone()
		{
			LinkedFilterSets clonedLinkedFilterSets = new LinkedFilterSets();
			foreach (LinkedFilterSet linkedFilterSet in linkedFilterSets)
			{
				clonedLinkedFilterSets.Add((LinkedFilterSet)linkedFilterSet.Clone());
			}
			return clonedLinkedFilterSets;
		}

		#endregion

        public void RemoveFiltersForWorksheet(ExcelReportViewModel reportModel)
        {
            foreach (LinkedFilterSet linkedFilterSet in linkedFilterSets)
            {
                linkedFilterSet.RemoveFiltersForWorksheet(reportModel);
            }

            //Once a linked filter set only has one linked filter left or less, there's no point in keeping the filter set around.
            linkedFilterSets.RemoveAll(lfs => lfs.LinkedFilters.Count() <= 1);
        }

        public void RemoveFiltersNotForWorksheets(List<string> worksheetNames)
        {
            foreach (LinkedFilterSet linkedFilterSet in linkedFilterSets)
            {
                linkedFilterSet.RemoveFiltersNotForWorksheets(worksheetNames);
            }

            //Once a linked filter set only has one linked filter left or less, there's no point in keeping the filter set around.
            linkedFilterSets.RemoveAll(lfs => lfs.LinkedFilters.Count() <= 1);
        }


        /// <summary>
        /// One cache is shared across all sets so each worksheet is resolved only once.
        /// </summary>
        public void PopulateWorksheetReferences(Microsoft.Office.Interop.Excel.Workbook workbook)
        {
            var worksheetCache = new Dictionary<string, Microsoft.Office.Interop.Excel.Worksheet>();
            foreach (LinkedFilterSet linkedFilterSet in linkedFilterSets)
            {
                linkedFilterSet.PopulateWorksheetReferences(workbook, worksheetCache);
            }

            //Once a linked filter set only has one linked filter left or less, there's no point in keeping the filter set around.
            linkedFilterSets.RemoveAll(lfs => lfs.LinkedFilters.Count() <= 1);
        }
    }
}
