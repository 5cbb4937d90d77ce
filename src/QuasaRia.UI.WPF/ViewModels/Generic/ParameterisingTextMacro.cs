/*
 * Describes one insertable text macro for a list: the text shown, the text inserted, an example, a
 * tooltip and optional nested display options. Its visibility follows a basic or advanced mode
 * read through AdvancedItemModeFn. The template properties switch between two views depending on
 * whether TemplateObj is set. Visibility is computed on each read, so UpdateVisibility must be
 * called after the mode changes for bound views to refresh.
 */
using QuasaRia.UI.WPF.Helpers;
using System;
using System.Collections.Generic;
using System.Windows;

namespace QuasaRia.UI.WPF.ViewModels.Generic
{
    public class ParameterisingTextMacro : NotificationObject
    {
        private string insertionText;

        public string ExampleText { get; set; } = string.Empty;

        public string DisplayText { get; set; }

        public string InsertionText
        {
            get
            {
                // With no explicit insertion text, the display text is inserted as it is.
                if (insertionText == null)
                {
                    return DisplayText;
                }

                return insertionText;
            }
            set => insertionText = value;
        }

        public string Tooltip { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this is a member displayed as an advanced feature.
        /// </summary>
        /// <value>
        /// <c>true</c> if the member is displayed only as an advanced feature; otherwise, <c>false</c>.
        /// </value>
        public bool AdvancedFeature { get; set; }

        public List<ParameterisingTextMacro> DisplayOptions { get; set; }

        public ParameterisingTextMacro SelectedDisplayOption { get; set; }

        public Visibility ItemVisibility
        {
            get
            {
                Visibility result = Visibility.Visible;

                // In basic mode, items with nested options hide only when flagged as advanced;
                // plain items hide when they have no example text.
                if (DisplayOptions != null)
                {
                    if (BasicMode && AdvancedFeature)
                    {
                        result = Visibility.Collapsed;
                    }
                }
                else
                {
                    // The comparison is with an empty string, so an ExampleText set to null still
                    // counts as an example and the item stays visible.
                    if (BasicMode && ExampleText == string.Empty)
                    {
                        result = Visibility.Collapsed;
                    }
                }

                return result;
            }
        }

        private bool BasicMode
        {
            get
            {
                bool result = false;

                // With no mode function the item counts as being in advanced mode, so nothing is
                // collapsed.
                if (AdvancedItemModeFn != null)
                {
                    result = !AdvancedItemModeFn();
                }

                return result;
            }
        }

        public Func<bool> AdvancedItemModeFn { get; set; }

        public object TemplateObj { get; set; }

        public Visibility TemplateObjVisibility
        {
            get
            {
                Visibility result = Visibility.Collapsed;

                if (TemplateObj != null)
                {
                    result = Visibility.Visible;
                }

                return result;
            }
        }

        public Visibility TemplateObjVisibilityInverted
        {
            get
            {
                Visibility result = Visibility.Visible;

                if (TemplateObj != null)
                {
                    result = Visibility.Collapsed;
                }

                return result;
            }
        }

        public void UpdateVisibility()
        {
            RaisePropertyChanged(() => ItemVisibility);

            // Nested options are refreshed recursively, so their visibility follows the same mode.
            DisplayOptions?.ForEach(d => d.UpdateVisibility());
        }
    }
}
