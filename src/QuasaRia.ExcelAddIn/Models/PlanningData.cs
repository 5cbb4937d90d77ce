/*
 * Holds a report's planning cells keyed by OLAP tuple. ResetNonPersistables re-binds them to live
 * data after loading: each key tuple is reset, and the cell gets its key as its tuple. If any key
 * fails, all cell data is dropped and an error message is added to args.
 */
using System.Collections.Generic;
using QuasaRia.Core.Collections.Dictionaries;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports.Results;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Validation;
using Newtonsoft.Json;

namespace QuasaRia.Excel.AddIn.Models
{
	/// <summary>
	/// Contains all the planning data associated with a report.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class PlanningData
	{
		[JsonProperty]
		public JsonSerializableDictionary<OlapTuple, PlanningCell> PlanningCells { get; set; }

		/// <summary>
		/// Gets whether the planning data is populated.
		/// </summary>
		public bool HasPlanningCells
		{
			// False for both a null and an empty dictionary.
			get { return PlanningCells.IsNotNullOrEmpty(); }
		}

		public bool ResetNonPersistables(OlapResetNonPersistablesEventArgs args)
		{
			bool valid = true;
			if (HasPlanningCells)
			{
				const string outOfDateMessageTemplate = "Unable to load planning cell data {0} due to missing element {1}.";
				foreach (KeyValuePair<OlapTuple, PlanningCell> planningCell in PlanningCells)
				{
					// The && short-circuits. Once one key fails, the keys after it are not reset
					// and their cells are not re-bound.
					valid = valid && planningCell.Key.ResetNonPersistables(args, true, outOfDateMessageTemplate);

					if (valid)
					{
						planningCell.Value.Tuple = planningCell.Key;
					}
				}

				if (!valid)
				{
					// All cells are dropped, not just the failing ones.
					PlanningCells = null; //Remove invalid cell data.
					args.AddValidationMessage("Planning cell information saved in the workbook is no longer valid. You need to re-run the report before you can submit planning values.", ValidationLevel.Error);
				}
			}
			// True when there were no cells to check.
			return valid;
		}
	}
}
