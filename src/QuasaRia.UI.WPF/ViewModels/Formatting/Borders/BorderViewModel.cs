/*
 * Edits one Border model through six BorderSegmentViewModel wrappers, one for each edge and each
 * inside line. The constructor fixes a list of five line types, selects Thin, wraps the segments,
 * wires the commands and picks a starting color from the existing segments. The selected line type
 * and selected color are shared state that every preset and toggle reads. Presets write straight
 * to the Border model and then call RaiseBordersModified so all six wrappers announce the change.
 * Toggles and the inherit command work through the wrappers instead.
 */
using System;
using System.Collections.ObjectModel;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Reports.Formatting.Borders;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.UI.WPF.Helpers.Commands;

namespace QuasaRia.UI.WPF.ViewModels.Formatting.Borders
{
    public class BorderViewModel : QuasaRiaViewModel
    {
        /// <summary>
        /// One entry in the line-type list: a style and weight pair with the text shown for it,
        /// which presets and toggles copy onto segments.
        /// </summary>
        public class LineType : QuasaRiaViewModel
        {
            public BorderLineStyle LineStyle { get; set; }
            public BorderLineWeight LineWeight { get; set; }
            public string Description { get; set; }
        }

        /// <summary>
        /// Filled once by the constructor in the order None, Thin, Medium, Thick, Double; no other
        /// member of this class adds to or removes from it.
        /// </summary>
        public ObservableCollection<LineType> LineTypes { get; } = new ObservableCollection<LineType>();

        #region Border Properties

        Border border;
        /// <summary>
        /// A new GUID per instance, so BorderColorGroupName differs between any two instances of
        /// this view model.
        /// </summary>
        string id = Guid.NewGuid().ToString();

        public string BorderColorGroupName => id + "BorderColor";

        string selectedBorderColorArgb;

        /// <summary>
        /// The ARGB color string that presets and toggles write onto segments; assigning an equal
        /// value raises no change notification.
        /// </summary>
        public string SelectedBorderColorArgb
        {
            get => selectedBorderColorArgb;
            set
            {
                if (selectedBorderColorArgb != value)
                {
                    selectedBorderColorArgb = value;
                    RaisePropertyChanged(() => SelectedBorderColorArgb);
                }
            }
        }

        private LineType selectedLineType;
        /// <summary>
        /// The line type that presets and toggles apply; it holds one of the LineTypes entries and
        /// starts as Thin.
        /// </summary>
        public LineType SelectedLineType
        {
            get => selectedLineType;
            set
            {
                if (selectedLineType != value)
                {
                    selectedLineType = value;
                    RaisePropertyChanged(() => SelectedLineType);
                }
            }
        }

        /// <summary>
        /// Set only by the constructor.
        /// </summary>
        public bool IsConditionalOverride { get; private set; }

        /// <summary>
        /// Returns the Border passed to the constructor; the presets change it in place.
        /// </summary>
        public Border Border => border;

        /// <summary>
        /// Each wrapper is built over the matching segment of border and is used by the toggles,
        /// the starting color and change notification.
        /// </summary>
        public BorderSegmentViewModel LeftBorder { get; private set; }
        public BorderSegmentViewModel RightBorder { get; private set; }
        public BorderSegmentViewModel TopBorder { get; private set; }
        public BorderSegmentViewModel BottomBorder { get; private set; }
        public BorderSegmentViewModel InsideHorizontalBorder { get; private set; }
        public BorderSegmentViewModel InsideVerticalBorder { get; private set; }

        #endregion

        #region Commands

        public RelayCommand NoBorderPresetCommand { get; private set; }

        public RelayCommand OutlinePresetCommand { get; private set; }

        public RelayCommand AccountingPresetCommand { get; private set; }

        public RelayCommand InheritAllBordersCommand { get; private set; }
        public RelayCommand ToggleLeftBorderCommand { get; private set; }
        public RelayCommand ToggleTopBorderCommand { get; private set; }

        public RelayCommand ToggleInsideVerticalBorderCommand { get; private set; }
        public RelayCommand ToggleInsideHorizontalBorderCommand { get; private set; }

        public RelayCommand ToggleBottomBorderCommand { get; private set; }
        public RelayCommand ToggleRightBorderCommand { get; private set; }
        #endregion

        /// <summary>
        /// Contract.RequiresNotNull rejects a null border before any line type or wrapper is built.
        /// </summary>
        public BorderViewModel(Border border, bool isConditionalOverride)
        {
            Contract.RequiresNotNull(border, nameof(border));
            this.border = border;
            this.IsConditionalOverride = isConditionalOverride;

            // The "None" entry still carries a continuous style with no weight; the outline
            // preset swaps that selection for medium.
            var noneLine = new LineType()
            {
                Description = "None",
                LineStyle = BorderLineStyle.Continuous,
                LineWeight = BorderLineWeight.None
            };
            LineTypes.Add(noneLine);
            
            thinLineType = new LineType()
            {
                Description = "Thin",
                LineStyle = BorderLineStyle.Continuous,
                LineWeight = BorderLineWeight.Thin
            };
            LineTypes.Add(thinLineType);

            mediumLineType = new LineType()
            {
                Description = "Medium",
                LineStyle = BorderLineStyle.Continuous,
                LineWeight = BorderLineWeight.Medium
            };
            LineTypes.Add(mediumLineType);

            var thickLine = new LineType()
            {
                Description = "Thick",
                LineStyle = BorderLineStyle.Continuous,
                LineWeight = BorderLineWeight.Thick
            };
            LineTypes.Add(thickLine);

            doubleLineType = new LineType()
            {
                Description = "Double",
                LineStyle = BorderLineStyle.Double,
                LineWeight = BorderLineWeight.Thin
            };
            LineTypes.Add(doubleLineType);
            // Thin is the starting selection, so a toggle or outline used right after opening
            // draws thin continuous lines.
            SelectedLineType = thinLineType;

            LeftBorder = new BorderSegmentViewModel(border.LeftBorder);
            RightBorder = new BorderSegmentViewModel(border.RightBorder);
            TopBorder = new BorderSegmentViewModel(border.TopBorder);
            BottomBorder = new BorderSegmentViewModel(border.BottomBorder);
            InsideHorizontalBorder = new BorderSegmentViewModel(border.InsideHorizontalBorder);
            InsideVerticalBorder = new BorderSegmentViewModel(border.InsideVerticalBorder);

            // Every command here is created with the Unsecured claim type from a fresh ClaimTypes
            // instance.
            var claimsTypes = new ClaimTypes();

            NoBorderPresetCommand = new RelayCommand("No Border", claimsTypes.Unsecured, p => SetNoBorder());
            OutlinePresetCommand = new RelayCommand("Outline Border", claimsTypes.Unsecured, p => SetOutlineBorder());
            AccountingPresetCommand = new RelayCommand("Single Top Line, Double Bottom Line", claimsTypes.Unsecured, p => SetAccountingBorder());

            InheritAllBordersCommand = new RelayCommand("Inherit All Borders", claimsTypes.Unsecured, p => ResetBorder());
            ToggleLeftBorderCommand = new RelayCommand("Toggle Left Border", claimsTypes.Unsecured, p => ToggleBorder(LeftBorder));
            ToggleTopBorderCommand = new RelayCommand("Toggle Top Border", claimsTypes.Unsecured, p => ToggleBorder(TopBorder));
            ToggleInsideVerticalBorderCommand = new RelayCommand("Toggle Inside Vertical Border", claimsTypes.Unsecured, p => ToggleBorder(InsideVerticalBorder));
            ToggleInsideHorizontalBorderCommand = new RelayCommand("Toggle Inside Horizontal Border", claimsTypes.Unsecured, p => ToggleBorder(InsideHorizontalBorder));
            ToggleBottomBorderCommand = new RelayCommand("Toggle Bottom Border", claimsTypes.Unsecured, p => ToggleBorder(BottomBorder));
            ToggleRightBorderCommand = new RelayCommand("Toggle Right Border", claimsTypes.Unsecured, p => ToggleBorder(RightBorder));

            // Runs last because it reads the six segment wrappers created above; going through the
            // property also raises its change notification.
            SelectedBorderColorArgb = DefaultSelectedBorderColor();
        }

        /// <summary>
        /// Scans bottom, top, left, right, inside horizontal, then inside vertical, and returns the
        /// color of the first segment whose style is not None and whose color is not null; a styled
        /// segment with a null color does not stop the scan. If no segment qualifies, the literal
        /// fallback is returned. Example: a border whose only styled segment is the left one,
        /// colored #FF123456, yields #FF123456.
        /// </summary>
        private string DefaultSelectedBorderColor()
        {
            string defaultBorderColor = null;
            foreach (var borderSegment in new[] { BottomBorder, TopBorder, LeftBorder, RightBorder, InsideHorizontalBorder, InsideVerticalBorder })
            {
                if (borderSegment.LineStyle != BorderLineStyle.None)
                {
                    defaultBorderColor = borderSegment.BorderColorArgb;
                    if (defaultBorderColor != null) break;
                }
            }
            if (defaultBorderColor == null) defaultBorderColor = "#FF000000";
            return defaultBorderColor;
        }

        /// <summary>
        /// Clears every segment, then makes the top a thin continuous line and the bottom a thin
        /// double line, both in the selected color. SelectedLineType is forced to Thin even though
        /// both lines use fixed styles.
        /// </summary>
        private void SetAccountingBorder()
        {
            SetNoBorder();

            SelectedLineType = thinLineType;
            // Runs before the color is copied so neither segment receives the value this check
            // replaces.
            EnsureSelectedColorIsNotTransparent();

            border.TopBorder.LineStyle = BorderLineStyle.Continuous;
            border.TopBorder.LineWeight = BorderLineWeight.Thin;
            border.TopBorder.BorderColorArgb = SelectedBorderColorArgb;
            border.BottomBorder.LineStyle = BorderLineStyle.Double;
            border.BottomBorder.LineWeight = BorderLineWeight.Thin;
            border.BottomBorder.BorderColorArgb = SelectedBorderColorArgb;

            RaiseBordersModified();
        }

        /// <summary>
        /// Clears all segments, then draws the four outer edges with the selected line type and
        /// color; the inside lines stay cleared.
        /// </summary>
        private void SetOutlineBorder()
        {
            SetNoBorder();

            // A None selection would give no visible outline, so Medium is used and the selection
            // changes to show it.
            if (SelectedLineType.LineWeight == BorderLineWeight.None)
            {
                SelectedLineType = mediumLineType;
            }
            EnsureSelectedColorIsNotTransparent();

            foreach (var b in new[] { border.TopBorder, border.LeftBorder, border.RightBorder, border.BottomBorder })
            {
                b.LineStyle = SelectedLineType.LineStyle;
                b.LineWeight = SelectedLineType.LineWeight;
                b.BorderColorArgb = SelectedBorderColorArgb;
            }

            RaiseBordersModified();
        }

        /// <summary>
        /// Replaces the one literal checked here with the same fallback DefaultSelectedBorderColor
        /// uses; any other color is left as it is.
        /// </summary>
        private void EnsureSelectedColorIsNotTransparent()
        {
            if (SelectedBorderColorArgb == "#00FFFFFF") SelectedBorderColorArgb = "#FF000000";
        }

        /// <summary>
        /// Clears every segment of the Border model and notifies all wrappers; the accounting and
        /// outline presets start with it so no earlier segment survives.
        /// </summary>
        private void SetNoBorder()
        {
            border.Clear();
            RaiseBordersModified();
        }

        /// <summary>
        /// Presets change the Border model directly rather than through the wrappers, so each
        /// wrapper must re-raise its properties or the view would keep showing the old values.
        /// </summary>
        private void RaiseBordersModified()
        {
            TopBorder.RaisePropertiesChanged();
            BottomBorder.RaisePropertiesChanged();
            LeftBorder.RaisePropertiesChanged();
            RightBorder.RaisePropertiesChanged();
            InsideHorizontalBorder.RaisePropertiesChanged();
            InsideVerticalBorder.RaisePropertiesChanged();
        }

        /// <summary>
        /// Acts as an on/off switch keyed on the current selection. If the segment differs from the
        /// selection in style, weight or color, the selection is applied; if all three already
        /// match, the segment is cleared. Example: with Thin and #FF000000 selected, a cleared left
        /// edge becomes thin black on the first click and is cleared on the second. Picking Medium
        /// first would turn that thin black edge medium instead of clearing it.
        /// </summary>
        private void ToggleBorder(BorderSegmentViewModel borderSegment)
        {
            if ((borderSegment.LineStyle != SelectedLineType.LineStyle)
                || (borderSegment.LineWeight != SelectedLineType.LineWeight)
                || (borderSegment.BorderColorArgb != SelectedBorderColorArgb))
            {
                borderSegment.LineStyle = SelectedLineType.LineStyle;
                borderSegment.LineWeight = SelectedLineType.LineWeight;
                borderSegment.BorderColorArgb = SelectedBorderColorArgb;
            }
            else
            {
                borderSegment.Clear();
            }
            // Only this wrapper announces changes, since it is the only segment touched.
            borderSegment.RaisePropertiesChanged();
        }

        /// <summary>
        /// Clears all six segments through their wrappers.
        /// </summary>
        private void ResetBorder()
        {
            LeftBorder.Clear();
            RightBorder.Clear();
            TopBorder.Clear();
            BottomBorder.Clear();
            InsideHorizontalBorder.Clear();
            InsideVerticalBorder.Clear();
        }

        #region LineType presets
        /// <summary>
        /// Kept so the constructor and the accounting and outline presets can select these entries
        /// by reference; None and Thick are held only by the list.
        /// </summary>
        private LineType mediumLineType;
        private LineType thinLineType;
        private LineType doubleLineType;
        #endregion
    }
}
