/*
 * Names a planning data source and the MergeItem list of tables and their data.
 */
using System;
using System.Collections.Generic;

namespace QuasaRia.Core.ApiClient.Models.Planning
{
    public class RunMergeProcedureQueriesRequest
    {
        public Guid PlanningDataSourceId {get;set;}
        public List<MergeItem> MergeProcedureItems {get;set;}
    }
}
