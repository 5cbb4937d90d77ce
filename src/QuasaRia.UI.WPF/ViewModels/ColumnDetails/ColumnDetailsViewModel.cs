/*
 * Shows the details of one report column. For a value column it lists the members in the column's
 * tuple and selects the first. Each selected member's dimension is passed to the data dictionary
 * panel. For any other column the first dimension in the tuple goes there directly. SetColumn must
 * run before IsValueColumn or SelectedMember is used, because those read the column definition,
 * schema and cube name it stores. Errors during setup are logged and shown in the message panel
 * rather than thrown.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Exceptions;
using QuasaRia.Core.Olap.Reports.Columns.Headings;
using QuasaRia.Core.Olap.Schema;
using QuasaRia.Core.Reports.Olap.Columns;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.ViewModels.DataDictionary;
using QuasaRia.UI.WPF.ViewModels.Messages;
using QuasaRia.UI.WPF.Views;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace QuasaRia.UI.WPF.ViewModels.ColumnDetails
{
    public class ColumnDetailsViewModel : QuasaRiaViewModel
    {
        private ColumnDefinition columnDefinition;
        private Member selectedMember;
        private string cubeUniqueName;
        private ISchemaProvider schema;
        /// <summary>
        /// True while the data dictionary panel has a dimension to show, coming either from the
        /// selected member or from the column's tuple.
        /// </summary>
        private bool hasDimension;

        public ObservableCollection<Member> Members { get; } = new ObservableCollection<Member>();

        public DataDictionaryViewModel DataDictionaryViewModel { get; } = new DataDictionaryViewModel();

        public MessagePanelViewModel MessagePanelViewModel { get; } = new MessagePanelViewModel();

        public ColumnDetailsViewModel()
        {
        }

        /// <summary>
        /// Reads the stored column definition, so it throws a NullReferenceException if read before
        /// SetColumn has stored one.
        /// </summary>
        public bool IsValueColumn
        {
            get
            {
                return this.columnDefinition.ColumnType == Core.Reports.Olap.Columns.ColumnType.Value;
            }
        }

        public Member SelectedMember
        {
            get { return this.selectedMember; }
            set
            {
                if (selectedMember != value)
                {
                    this.selectedMember = value;

                    // Clearing the selection only hides the dictionary through HasDimension; the
                    // dimension last passed to DataDictionaryViewModel is left in place.
                    if (this.selectedMember == null)
                    {
                        this.HasDimension = false;
                    }
                    else
                    {
                        // Relies on schema and cubeUniqueName already set by SetColumn; SetColumn
                        // stores them before it sets the first selection.
                        this.DataDictionaryViewModel.SetDimension(this.selectedMember.Dimension, this.schema, this.cubeUniqueName);
                        this.HasDimension = true;
                    }

                    RaisePropertyChanged(() => this.SelectedMember);
                }
            }
        }

        public bool HasDimension
        {
            get { return this.hasDimension; }
            set
            {
                if (this.hasDimension != value)
                {
                    this.hasDimension = value;
                    RaisePropertyChanged(() => this.HasDimension);
                }
            }
        }

        /// <summary>
        /// Can be called again for another column: the stored values are replaced and the member
        /// list is rebuilt from empty.
        /// </summary>
        public void SetColumn(ColumnDefinition columnDefinition, ISchemaProvider schema, string cubeUniqueName)
        {
            Contract.RequiresNotNull(columnDefinition, nameof(columnDefinition));
            Contract.RequiresNotNull(schema, nameof(schema));
            Contract.RequiresNotNull(cubeUniqueName, nameof(cubeUniqueName));

            this.columnDefinition = columnDefinition;
            this.schema = schema;
            this.cubeUniqueName = cubeUniqueName;

            try
            {
                this.Members.Clear();

                if (this.IsValueColumn)
                {
                    foreach (Member member in columnDefinition.Tuple.OfType<Member>())
                    {
                        this.Members.Add(member);
                    }

                    // Selects the first member, or null when the tuple has no members, which sets
                    // HasDimension to false.
                    this.SelectedMember = this.Members.FirstOrDefault();
                }
                else
                {
                    // Only the first Dimension element of the tuple is used; a tuple with none
                    // leaves the dictionary hidden.
                    var dimension = columnDefinition.Tuple.OfType<Dimension>().FirstOrDefault();
                    this.HasDimension = dimension != null;

                    if (this.HasDimension)
                    {
                        this.DataDictionaryViewModel.SetDimension(dimension, this.schema, this.cubeUniqueName);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged through the logger from the container and shown in the
                // message panel instead of being rethrown.
                var logger = IocContainer.Instance.Get<IOldLogger>();
                var message = "An unexepcted error occurred while setting the column details.";

                logger.Error<ColumnDetailsViewModel>(message, ex);

                MessagePanelViewModel.SetError(new[] { ex }, message);
            }

            // Raised after the try block, so bindings re-read the column type even when setup
            // failed.
            RaisePropertyChanged(() => this.IsValueColumn);
        }
    }
}
