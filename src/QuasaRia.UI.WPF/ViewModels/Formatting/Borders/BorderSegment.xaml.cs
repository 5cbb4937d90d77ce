/*
 * Exposes one border segment's line style, weight and ARGB color to bindings by reading and
 * writing straight through to the wrapped BorderSegment, so the view model keeps no copy of these
 * values. Each setter writes only when the value differs, then raises change notice for itself and
 * for any derived property it affects, IsDoubleLine or StrokeThickness. RaisePropertiesChanged
 * re-announces every property after the segment changes underneath, and Clear relies on it.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Reports.Formatting.Borders;
using QuasaRia.UI.WPF.Helpers.Converters.Borders;
using System;
using System.Xml.Serialization;

namespace QuasaRia.UI.WPF.ViewModels.Formatting.Borders
{
    public class BorderSegmentViewModel : QuasaRiaViewModel
    {
        /// <summary>
        /// Set once in the constructor and never null after it; every property reads and writes
        /// this object directly.
        /// </summary>
        private BorderSegment borderSegment;

        public BorderLineStyle LineStyle
        {
            get
            {
                return borderSegment.LineStyle;
            }
            set
            {
                if (borderSegment.LineStyle != value)
                {
                    borderSegment.LineStyle = value;
                    this.RaisePropertyChanged(() => this.LineStyle);
                    // IsDoubleLine is derived from LineStyle, so bindings to it must be told as
                    // well.
                    this.RaisePropertyChanged(() => this.IsDoubleLine);
                }
            }
        }

        public BorderLineWeight LineWeight
        {
            get
            {
                return borderSegment.LineWeight;
            }
            set
            {
                if (borderSegment.LineWeight != value)
                {
                    borderSegment.LineWeight = value;
                    this.RaisePropertyChanged(() => this.LineWeight);
                    // StrokeThickness is computed from LineWeight, so it is re-announced with it.
                    this.RaisePropertyChanged(() => this.StrokeThickness);
                }
            }
        }

        public string BorderColorArgb
        {
            get
            {
                // A null stored color is shown as this default but stays null in the segment until
                // a setter writes a value.
                return borderSegment.BorderColorArgb ?? "#FF000000";
            }
            set
            {
                if (borderSegment.BorderColorArgb != value)
                {
                    borderSegment.BorderColorArgb = value;
                    this.RaisePropertyChanged(() => this.BorderColorArgb);
                }
            }
        }

        public bool IsDoubleLine
        {
            get
            {
                return borderSegment.LineStyle == BorderLineStyle.Double;
            }
        }

        public int StrokeThickness
        {
            get
            {
                // Recomputed from the current weight on every read; nothing is cached.
                return BorderConverterUtils.StrokeThickness(this.LineWeight);
            }
        }

        public BorderSegmentViewModel(BorderSegment borderSegment)
        {
            Contract.RequiresNotNull(borderSegment, nameof(borderSegment));
            this.borderSegment = borderSegment;
        }

        /// <summary>
        /// Needed whenever the segment was changed without going through these setters, since then
        /// no notice was raised.
        /// </summary>
        public void RaisePropertiesChanged()
        {
            this.RaisePropertyChanged(() => this.LineStyle);
            this.RaisePropertyChanged(() => this.LineWeight);
            this.RaisePropertyChanged(() => this.BorderColorArgb);
            this.RaisePropertyChanged(() => this.IsDoubleLine);
            this.RaisePropertyChanged(() => this.StrokeThickness);
        }

        public void Clear()
        {
            // The segment is reset directly, bypassing the setters, so every property, derived
            // ones included, is re-announced afterwards.
            borderSegment.Clear();
            this.RaisePropertiesChanged();
        }
    }
}
