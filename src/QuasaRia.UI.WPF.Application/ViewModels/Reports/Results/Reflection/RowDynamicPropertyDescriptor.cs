/*
 * Exposes one result cell as a named dynamic property of a results row, so a grid binding by
 * column name resolves to that cell's view model. ResultsRowViewModel creates one descriptor per
 * cell, named Column0, Column1 and so on, and returns them from GetProperties.
 */
using System;
using System.ComponentModel;

namespace QuasaRia.UI.WPF.Application.ViewModels.Reports.Results.Reflection
{
    /// <summary>
    /// Represents a view model object that is dynamically generated, returned through an <see cref="IRowDynamicObject" />
    /// </summary>
    public class RowDynamicPropertyDescriptor : PropertyDescriptor
    {
        private readonly Type propertyType;
        private readonly DataCellViewModel cell;

        public RowDynamicPropertyDescriptor(DataCellViewModel cell, string propertyName, Type propertyType, Attribute[] propertyAttributes) : base(propertyName, propertyAttributes)
        {
            this.cell = cell;
            this.propertyType = propertyType;
        }

        public override Type ComponentType => typeof(ResultsRowViewModel);

        public override bool IsReadOnly => false;

        public override Type PropertyType => propertyType;

        public override bool CanResetValue(object component) => true;

        /// <summary>
        /// The component argument is ignored, because each descriptor is tied to one cell at
        /// construction and always returns that cell.
        /// </summary>
        public override object GetValue(object component) => cell;

        public override void ResetValue(object component)
        {
            // Do nothing
        }

        /// <summary>
        /// Writes and resets do nothing, so the stored cell is never replaced.
        /// </summary>
        public override void SetValue(object component, object value)
        {
            // Do nothing
        }

        public override bool ShouldSerializeValue(object component) => false;
    }
}
