/*
 * Asks for one header-table item and a list of fact-table items to be inserted for a planning data
 * source.
 */
using System;
using System.Collections.Generic;
using QuasaRia.Core.Data.Entities;

namespace QuasaRia.Core.ApiClient.Models.Planning
{
    public class InsertPlanningHeaderAndFactRecordsRequest
    {
        public Guid PlanningDataSourceId { get; set; }
        public MergeItem HeaderTableInsertItem { get; set; }
        public List<MergeItem> FactTableInsertItems { get; set; }
    }

    /// <summary>
    /// Pairs a target table Entity with its data held as a string. RunMergeProcedureQueriesRequest
    /// uses this class as well.
    /// </summary>
    public class MergeItem
    {
        public Entity Table { get; set; }
        public string DataTableBase64Serialized { get; set; }
    }
}
