/*
 * Holds the dimensions placed on one axis of an OlapReport together with their
 * ColumnDefinitionCollection, and forwards most column operations to that collection. Only the two
 * properties are serialized. The report reference is supplied through the constructor or
 * Initialize, and ResetNonPersistables then swaps each stored dimension for the instance the reset
 * arguments resolve. Caption changes and replacements of user-created dimensions are applied to
 * both Dimensions and the column definitions. Subclasses decide how selection changes affect the
 * axis.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Reports.Olap.Columns;
using QuasaRia.Core.Reports.Olap.EventArgs;
using QuasaRia.Core.Serialization.Reports;
using Newtonsoft.Json;

namespace QuasaRia.Core.Reports.Olap.Axes
{
    [JsonObject(MemberSerialization.OptIn)]
    [SuppressMessage("Zalvinix.Standards", "OG0003:All Fields, properties, and methods must include the appropriate access modifier", Justification = "Reviewed. Suppression is OK here.")]
    public abstract class Axis : IPersistable
    {
        #region Protected Fields

        protected OlapReport report;

        #endregion

        #region Properties

        [JsonProperty]
        public List<Dimension> Dimensions { get; private set; }

        [JsonProperty]
        public ColumnDefinitionCollection ColumnDefinitions { get; protected set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Clear gives both properties fresh empty collections, so neither property is null after
        /// construction.
        /// </summary>
        public Axis()
        {
            Clear();
        }

        public Axis(OlapReport report)
            : this()
        {
            Contract.RequiresNotNull((object)report, nameof(report));
            this.report = report;
        }

        #endregion

        #region Public Methods

        public virtual void UpdateColumnIndexes(Dictionary<OlapTuple, int> newIndexes)
        {
            ColumnDefinitions.UpdateColumnIndexes(newIndexes);
        }

        public void UpdateColumnMembers(IEnumerable<QuasaRia.Core.Olap.Elements.Members.Member> members)
        {
            ColumnDefinitions.UpdateColumnMembers(members);
        }

        public void OnCaptionsChanged(object sender, QuasaRia.Core.Olap.Reports.EventArgs.CaptionsChangedEventArgs args)
        {
            Dictionary<Dimension, Dimension> updatedDims;
            updatedDims = args.ChangedElements.OfType<Dimension>().ToUniqueDictionary(e => e);

            foreach (Dimension dim in Dimensions)
            {
                Dimension updatedDim;
                // The caption is copied onto the axis's own instance rather than swapping in the
                // changed one, so Dimensions keeps its existing objects. Matching relies on the
                // dictionary's key equality for Dimension.
                if (updatedDims.TryGetValue(dim, out updatedDim))
                {
                    dim.Caption = updatedDim.Caption;
                }
            }

            ColumnDefinitions.OnCaptionsChanged(sender, args);
        }

        public void ShiftColumnsRight(int ordinal)
        {
            ColumnDefinitions.ShiftColumnsRight(ordinal);
        }

        public void ClearAllColumnSorts()
        {
            ColumnDefinitions.ClearAllColumnSorts();
        }

        internal void SetColumnSort(OlapTuple tuple, QuasaRia.Core.Olap.Reports.SortOrder sortOrder)
        {
            ColumnDefinitions.SetColumnSort(tuple, sortOrder);
        }

        public void Initialize(OlapReport olapReport)
        {
            Contract.RequiresNotNull((object)olapReport, nameof(olapReport));
            report = olapReport;
        }

        public virtual bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
        {
            // The cast throws InvalidCastException unless the arguments are OLAP reset arguments.
            // Column definitions are reset before the dimension list is rebuilt, and the method
            // returns true whenever it completes.
            var olapArgs = (QuasaRia.Core.Olap.Reports.Serialization.OlapResetNonPersistablesEventArgs)args;

            ColumnDefinitions.ResetNonPersistables(args);

            ResetDimensionNonPersistables(args);

            return true;
        }
        #endregion
        #region Protected Methods

        protected virtual void Clear()
        {
            Dimensions = new List<Dimension>();
            ColumnDefinitions = new ColumnDefinitionCollection();
        }

        #endregion

        #region Private Methods

        private void ResetDimensionNonPersistables(ResetNonPersistablesEventArgs args)
        {
            // Building a new list keeps the original order while unresolved dimensions are
            // dropped. Each drop adds a warning that reads report.CubeUniqueName, so report must
            // be set first.
            var updatedDims = new List<Dimension>();
            var olapArgs = (QuasaRia.Core.Olap.Reports.Serialization.OlapResetNonPersistablesEventArgs)args;
            foreach (var dim in Dimensions)
            {
                Dimension updatedDim = olapArgs.GetDimension(dim);
                if (updatedDim == null)
                {
                    args.AddValidationMessage($@"Unable to find {dim.UniqueName} in {report.CubeUniqueName}.  It will be removed from the axis.", QuasaRia.Core.Validation.ValidationLevel.Warning);
                    continue;
                }
                updatedDims.Add(updatedDim);
            }
            Dimensions = updatedDims;
        }

        public virtual bool UpdateQuasaRiaCreatedDimensions<T>(IEnumerable<T> dimensions) where T : IQuasaRiaCreatedDimension
        {
            bool tupleChanged = false;
            // Iterates over a copy because the loop removes from and inserts into Dimensions,
            // which would break enumeration of the live list. Only dimensions whose runtime type
            // is assignable to T are considered, and they are matched to the new set by
            // UniqueName, ignoring case.
            foreach (Dimension dimension in new List<Dimension>(Dimensions).Where(d => typeof(T).IsAssignableFrom(d.GetType())))
            {
                var newDimension = dimensions.FirstOrDefault(d => d.UniqueName.Equals(dimension.UniqueName, System.StringComparison.OrdinalIgnoreCase));
                if (newDimension == null)
                {
                    Dimensions.Remove(dimension);
                    tupleChanged = true;
                }
                else
                {
                    tupleChanged |= (dimension as IQuasaRiaCreatedDimension).HasChanges(newDimension);
                    // The replacement goes back into the old position. In [A,B,C], replacing B
                    // removes it at index 1, leaving [A,C], then inserts at index 1 to give
                    // [A,B',C]. A dimension that was last is appended instead.
                    var ix = Dimensions.IndexOf(dimension);
                    Dimensions.Remove(dimension);
                    if (ix < Dimensions.Count)
                    {
                        Dimensions.Insert(ix, newDimension as Dimension);
                    }
                    else
                    {
                        Dimensions.Add(newDimension as Dimension);
                    }
                }
            }

            // The column definitions are told about the new dimensions only when a dimension was
            // removed or HasChanges reported a change.
            if (tupleChanged)
            {
                ColumnDefinitions.UpdateQuasaRiaCreatedDimensions(dimensions);
            }

            return tupleChanged;
        }


        public abstract void OnSelectionChanged(object sender, SelectionChangedEventArgs e);
        #endregion
    }
}
