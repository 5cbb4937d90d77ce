using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using QuasaRia.Core.Olap.Reports.Formatting;
using QuasaRia.Core.Reports.Olap.Results;
using QuasaRia.UI.WPF.Application.ViewModels.Reports.Results.Reflection;
using QuasaRia.UI.WPF.ViewModels;

#nullable enable

namespace QuasaRia.UI.WPF.Application.ViewModels.Reports.Results
{
    /// <summary>
    /// Represents a Row in the <see cref="ResultsGrid"/>
    /// </summary>
    public class ResultsRowViewModel : QuasaRiaViewModel, IEnumerable<DataCellViewModel>, ICustomTypeDescriptor
    {
        /// <summary>
        /// Each cell is exposed as a property named with this prefix plus its zero-based column
        /// index, e.g. "Column0", "Column3"; a grid column binding must use the same name to reach
        /// the cell.
        /// </summary>
        public const string FakeColumnNamePrefix = "Column";
        
        /// <summary>
        /// Holds one view model per cell, in column order, so the index passed to Cell() matches
        /// the suffix of the property name.
        /// </summary>
        private List<DataCellViewModel> cells;
        
        /// <summary>
        /// Built once in the constructor and returned as is by GetProperties(), so the set of
        /// columns is fixed for the life of the row.
        /// </summary>
        private PropertyDescriptorCollection propertyDescriptorCollection;
        
        private readonly ResultsRowView resultsRowView;

        /// <summary>
        /// The height of the row, null if the row is not visible
        /// </summary>
        public double? RowHeight => resultsRowView.RowHeight;

        /// <summary>
        /// True if the row is visible in the ResultsGrid
        /// </summary>
        public bool RowVisible => resultsRowView.RowVisible;

        
        /// <summary>
        /// Zero based index for this row
        /// </summary>
        public int RowIdx => resultsRowView.RowIdx;
        
        /// <summary>
        /// cellTypes must have at least as many entries as the row has cells, since it is indexed
        /// by cell position; a shorter list throws ArgumentOutOfRangeException.
        /// </summary>
        public ResultsRowViewModel(ResultsRowView resultsRowView, List<Type> cellTypes, ZeroHandling zeroHandling)
        {
            this.resultsRowView = resultsRowView;
            
            var count = resultsRowView.Count;
            cells = new List<DataCellViewModel>(count);

            var descriptors = new RowDynamicPropertyDescriptor[count];
            
            for (int i = 0; i < resultsRowView.Count; i++)
            {
                // Visibility is captured when the cell is created; later changes reach the cell
                // only through RefreshValues or RefreshExpandedState.
                var dataCellViewModel = new DataCellViewModel(resultsRowView.Cell(i), resultsRowView.RowVisible, zeroHandling);
                cells.Add(dataCellViewModel);

                var propertyName = $"{FakeColumnNamePrefix}{i}";

                // The descriptor holds the cell itself, so the grid reads the DataCellViewModel
                // rather than a raw value, and the declared type comes from the column header.
                var rowDynamicPropertyDescriptor = new RowDynamicPropertyDescriptor(dataCellViewModel, 
                                                                                    propertyName, 
                                                                                    cellTypes[i], 
                                                                                    Array.Empty<Attribute>());
                
                descriptors[i] = rowDynamicPropertyDescriptor;
            }

            propertyDescriptorCollection = new PropertyDescriptorCollection(descriptors);
        }

        /// <summary>
        /// Returns a cell for its 0-based cell index
        /// </summary>
        /// <param name="colIdx">The 0-based index</param>
        /// <returns></returns>
        public DataCellViewModel Cell(int colIdx) => cells[colIdx];

        /// <summary>
        /// Tell the UI to refresh its bindings
        /// </summary>
        /// <remarks>The UI rows inherit from <see cref="ViewModels.BindableBase"/> and so implement OnPropertyChanged() to the UI</remarks>
        public void RefreshValues()
        {
            RaisePropertyChanged(() => RowHeight);
            RaisePropertyChanged(() => RowVisible);
            
            // Row notifications are raised before the cells are refreshed, and each cell is handed
            // the current visibility read from the row view.
            cells.ForEach(c => c.RefreshValues(RowVisible));
        }
        
        public void RefreshExpandedState()
        {
            // These have changed when Grouping is collapsed / expanded. These are obtained from ResultsRowView, so refresh the UI bindings.
            RaisePropertyChanged(() => RowHeight);
            RaisePropertyChanged(() => RowVisible);
            
            // Passes the visibility read now, after the collapse or expand, so that cells hidden
            // by a collapsed group update together with the row.
            cells.ForEach(c => c.RefreshExpandedState(RowVisible));
        }
        
        /// <summary>
        /// Empties the cells but leaves the property descriptors, which still point at the old cell
        /// view models.
        /// </summary>
        public void Clear()
        {
            cells.Clear();
        }

        #region ICustomTypeDescriptor implementation

        public AttributeCollection GetAttributes() => TypeDescriptor.GetAttributes(this, true);

        public string GetClassName() => TypeDescriptor.GetClassName(this, true);

        public string GetComponentName() => TypeDescriptor.GetComponentName(this, true);

        public TypeConverter GetConverter() => TypeDescriptor.GetConverter(this, true);

        public EventDescriptor GetDefaultEvent() => TypeDescriptor.GetDefaultEvent(this, true);

        public PropertyDescriptor GetDefaultProperty() => TypeDescriptor.GetDefaultProperty(this, true);

        public object GetEditor(Type editorBaseType) => TypeDescriptor.GetEditor(this, editorBaseType, true);

        public IEnumerator<DataCellViewModel> GetEnumerator() => cells.GetEnumerator();

        public EventDescriptorCollection GetEvents() => TypeDescriptor.GetEvents(this, true);

        public EventDescriptorCollection GetEvents(Attribute[] attributes) =>
            TypeDescriptor.GetEvents(this, attributes, true);
        
        /// <summary>
        /// This overload returns the cached dynamic "ColumnN" descriptors, which are what lets the
        /// grid bind columns by name.
        /// </summary>
        public PropertyDescriptorCollection GetProperties() => propertyDescriptorCollection;

        /// <summary>
        /// The GridControl calls this to get a list of properties.
        /// </summary>
        /// <param name="attributes"></param>
        /// <returns></returns>
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes) => propertyDescriptorCollection;
        
        /// <summary>
        /// Every dynamic property belongs to the row itself, so the row is always the owner.
        /// </summary>
        public object GetPropertyOwner(PropertyDescriptor? pd) => this;

        #endregion ICustomTypeDescriptor implementation

        /// <summary>
        /// Non-generic enumeration yields the same cells as the generic one, including cells of
        /// hidden rows.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator() => cells.GetEnumerator();

    }

}
