/*
 * Models one single-dimension filter on a worksheet that can be switched into or out of a linked
 * filter set. Setting IsLinked builds a LinkedFilterIdentifier from the worksheet and the
 * dimension's unique name. It passes that identifier to the parent set view-model, then asks the
 * parent to recompute CanBeLinked and CannotBeLinkedReason for all of its filters. Clone makes a
 * shallow copy, so each set view-model keeps its own IsLinked flag while sharing the worksheet
 * wrapper, dimension and selection objects.
 */
using System;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Excel.AddIn.Models.LinkedFilters;
using QuasaRia.UI.WPF.ViewModels;
using QuasaRia.UI.WPF.ViewModels.Selections;
using Microsoft.Office.Interop.Excel;
using VSTOContrib.Core.Extensions;

namespace QuasaRia.Excel.AddIn.ViewModels
{
    public class LinkableFilterViewModel : QuasaRiaViewModel, ICloneable
    {
        #region Instance Fields

        private bool isLinked;
        private bool canBeLinked;
        private string cannotBeLinkedReason;
        /// <summary>
        /// Holds the worksheet wrapped by WithComCleanup, and the Worksheet property reads and
        /// writes through it. Reading Worksheet or WorksheetName before a worksheet is assigned
        /// throws a NullReferenceException.
        /// </summary>
        private ComObjectWrapper<Worksheet> worksheet;

        #endregion

        #region Instance Properties

        public LinkedFilterSetViewModel ParentLinkedFilterSetViewModel { get; set; }

        public Worksheet Worksheet
        {
            get => worksheet.Resource;
            set => worksheet = value.WithComCleanup();
        }

        public string WorksheetName => Worksheet.Name;

        public Dimension Dimension { get; set; }

        public bool IsLinked
        {
            get => isLinked;
            set
            {
                // Acts only on a real change, so setting the same value twice does not add or
                // remove the identifier twice.
                if (isLinked != value)
                {
                    isLinked = value;
                    // Without a parent, only the field changes and no notification is raised.
                    // InitialiseFilters relies on this: it seeds IsLinked before assigning the
                    // parent, so it does not add to the set again.
                    if (ParentLinkedFilterSetViewModel != null)
                    {
                        var linkedFilter = new LinkedFilterIdentifier
                        {
                            Worksheet = Worksheet,
                            DimensionUniqueName = Dimension.UniqueName
                        };
                        if (isLinked)
                            ParentLinkedFilterSetViewModel.AddFilter(linkedFilter);
                        else
                            ParentLinkedFilterSetViewModel.RemoveFilter(linkedFilter);
                        // Availability of every filter is recomputed because linking one filter
                        // can block others. For example, when Multiple Filters per Report is off,
                        // it blocks the other filters on the same worksheet.
                        ParentLinkedFilterSetViewModel.AbleLinkableFilterViewModels();
                        RaisePropertyChanged(() => IsLinked);
                    }
                }
            }
        }

        public bool CanBeLinked
        {
            get => canBeLinked;
            set
            {
                if (canBeLinked != value)
                {
                    canBeLinked = value;
                    RaisePropertyChanged(() => CanBeLinked);
                }
            }
        }

        public string CannotBeLinkedReason
        {
            get => cannotBeLinkedReason;
            set
            {
                if (cannotBeLinkedReason != value)
                {
                    cannotBeLinkedReason = value;
                    RaisePropertyChanged(() => CannotBeLinkedReason);
                }
            }
        }

        public SelectionViewModel SelectionViewModel { get; set; }

        /// <summary>
        /// Throws if SelectionViewModel was never assigned.
        /// </summary>
        public bool FilterVisible => SelectionViewModel.Visible;

        #endregion

        #region Instance Methods

        /// <summary>
        /// This is a shallow copy: reference fields such as the worksheet wrapper and Dimension
        /// point to the same objects as the source.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }

        #endregion
    }
}
