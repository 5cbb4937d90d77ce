/*
 * Edits a caption override for one OLAP dimension. The dimension is found by resolving the
 * caption's stored key against the report's schema. The constructor and the reset both go through
 * the Dimension setter, which keeps the base class's element, original name and ElementCaption key
 * in step with the chosen dimension. Paste checks and validation report problems as messages
 * rather than exceptions.
 */
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Reports.Captions;
using QuasaRia.Core.Olap.Reports.Captions.ElementCaptionKeys;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.Core.Validation;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.ViewModels.Captions.ElementCaptions;
using QuasaRia.UI.WPF.ViewModels.Selections;
using Humanizer;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRia.UI.WPF.ViewModels.Captions.ElementCaptions.Elements
{
    public class DimensionCaptionViewModel : OlapElementCaptionViewModel, IHasSettableDimension
    {
        private Dimension dimension;

        public DimensionCaptionViewModel(ElementCaption elementCaption, OlapReport report)
            : base(elementCaption, report)
        {
            // The key is expected to resolve to a Dimension. A non-null element of any other type
            // makes this cast throw.
            this.Dimension = (Dimension)elementCaption.ElementCaptionKey.GetElement(report.Schema, report.CubeUniqueName);
        }

        public Dimension Dimension
        {
            get { return this.dimension; }
            set
            {
                if (this.dimension != value)
                {
                    this.dimension = value;
                    this.element = this.dimension;
                    // The original name is the raw dimension name in title case, so "ProductLine"
                    // becomes "Product Line". It is null when no dimension is set.
                    this.originalElementName = this.dimension?.Name?.Humanize(LetterCasing.Title);
                    if (this.dimension == null)
                    {
                        // Clearing the dimension also clears the stored key, so the caption no
                        // longer points at any element.
                        this.ElementCaption.ElementCaptionKey = null;
                    }
                    else
                    {
                        this.ElementCaption.ElementCaptionKey = new DimensionCaptionKey(this.dimension);
                    }

                    // Element, OriginalElementName, Caption and UniqueName all come from the
                    // dimension, so each one is announced again for bound views.
                    this.RaisePropertyChanged(() => this.Dimension);
                    this.RaisePropertyChanged(() => this.Element);
                    this.RaisePropertyChanged(() => this.OriginalElementName);
                    this.RaisePropertyChanged(() => this.Caption);
                    this.RaisePropertyChanged(() => this.UniqueName);
                }
            }
        }

        public string UniqueName
        {
            get { return this.dimension?.UniqueName.RemoveSquareBrackets(); }
        }

        public override string Caption
        {
            // Falls back to the dimension's own caption only when no override is stored, that is
            // when it is null. An empty override string is returned as it is.
            get { return base.Caption ?? this.dimension?.Caption; }
            set { base.Caption = value; }
        }

        public override string LetterBall { get { return "D"; } }

        public override void ResetNonPersistables(OlapResetNonPersistablesEventArgs args)
        {
            // Finds the dimension again by unique name in the reset report's schema, so a
            // dimension must already be set on entry. The setter rebuilds the key only when the
            // instance it finds differs.
            this.Dimension = args.Report.Schema.GetDimension(args.Report.CubeUniqueName, this.dimension.UniqueName);
            this.RaisePropertyChanged(() => this.Caption);
        }

        public override string CanPasteMessage(OlapReport report)
        {
            string result = null;
            // Null means the paste is allowed. A missing dimension or an empty caption is reported
            // as incomplete. A dimension not among the target report's available dimensions,
            // compared with ==, is reported as not existing.
            if (this.Dimension != null && !string.IsNullOrEmpty(this.Caption))
            {
                if (!report.AvailableDimensions().Any(d => d == this.Dimension))
                {
                    result = this.Dimension.UniqueName.RemoveSquareBrackets() + " does not exist.";
                }
            }
            else
            {
                result = "Caption is not complete.";
            }

            return result;
        }

        protected override bool ValidateElement(List<ValidationMessage> validationMessages)
        {
            bool result = (this.Element != null);
            if (!result)
            {
                validationMessages.Add(new ValidationMessage
                {
                    Level = ValidationLevel.Error,
                    Message = "Dimension has not been specified.",
                });
            }

            return result;
        }
    }
}
