/*
 * Wraps one report default format for editing: it holds the format, a style editor built over the
 * format's style, an icon lookup by format type and the library-subscription state. Create
 * inspects the runtime type of a format and builds the matching editor, and each editor shown
 * passes through this base constructor. The constructor reads the subscription state from
 * LibraryPlugin once and copies it, so SubscriptionStatusChanged always compares against that
 * starting value. Save hands the style back through the style editor, and subclasses add their own
 * settings after it. Id, Name and LibraryObject read straight from the wrapped format on every
 * call.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Library;
using QuasaRia.Core.Olap.Reports.Formatting;
using QuasaRia.Core.Olap.Reports.Formatting.Defaults;
using QuasaRia.Core.Olap.Reports.Plugins;
using QuasaRia.UI.WPF.ViewModels.Formatting.Columns;
using QuasaRia.UI.WPF.ViewModels.Formatting.Defaults;
using QuasaRia.UI.WPF.ViewModels.Library;
using System;
using System.Collections.Generic;
using System.Windows;

using static QuasaRia.Core.Contracts.Contract;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.UI.WPF.ViewModels.Formatting.Rows;

namespace QuasaRia.UI.WPF.ViewModels.Formatting.Defaults
{
    /// <summary>
    /// Base editor for a report default format that may be subscribed from the shared library;
    /// Create picks the concrete editor by format type.
    /// </summary>
    public abstract class DefaultFormatViewModel : QuasaRiaViewModel, ILibraryObjectViewModel
    {
        /// <summary>
        /// Each instance fills its own copy in the constructor; IconPath only reads it, so lookups
        /// never add entries.
        /// </summary>
        Dictionary<DefaultFormatType, string> defaultFormatIcons = new Dictionary<DefaultFormatType, string>();

        /// <summary>
        /// Subclasses read the report's axes and pass it on to nested editors.
        /// </summary>
        protected OlapReport report;
        protected bool isSubscribedFromLibrary;
        /// <summary>
        /// Assigned once, at the end of the constructor, and never changed afterwards.
        /// </summary>
        protected bool wasOriginallySubscribed;

        /// <summary>
        /// Assigned only in the constructor, so one view model edits the same format for its whole
        /// life.
        /// </summary>
        public DefaultFormat DefaultFormat { get; private set; }
        public DefaultFormatType DefaultFormatType
        {
            get
            {
                // Read on every call rather than cached, so it always matches the wrapped format's
                // own type.
                return this.DefaultFormat.FormatType;
            }
        }
        public FormatStyleViewModel FormatStyle { get; private set; }
        public string IconPath
        {
            get
            {
                string iconPath;
                // Unknown types leave iconPath null, so the binding shows no icon.
                defaultFormatIcons.TryGetValue(this.DefaultFormatType, out iconPath);
                return iconPath;
            }
        }
        public bool AllowsConditionalOverrides { get; protected set; }

        public bool IsSubscribedFromLibrary
        {
            get
            {
                return isSubscribedFromLibrary;
            }
            set
            {
                // The comparison keeps an unchanged value from raising PropertyChanged; the setter
                // only records the choice and does not subscribe or unsubscribe anything itself.
                if (this.IsSubscribedFromLibrary != value)
                {
                    isSubscribedFromLibrary = value;
                    RaisePropertyChanged(() => this.IsSubscribedFromLibrary);
                }
            }
        }
        /// <summary>
        /// True when the user toggled library subscription during this edit, comparing against the
        /// state captured at construction.
        /// </summary>
        public bool SubscriptionStatusChanged
        {
            get
            {
                // For example, a format subscribed at start and then unticked gives false != true,
                // so true; ticking it again gives true != true, so false.
                return wasOriginallySubscribed != isSubscribedFromLibrary;
            }
        }

        public ILibraryObject LibraryObject
        {
            get
            {
                // The wrapped format itself is exposed, not a copy, so library code sees edits
                // made through this editor.
                return DefaultFormat;
            }
        }
        public Guid Id
        {
            get
            {
                return DefaultFormat.Id;
            }
        }

        public string Name
        {
            get
            {
                return DefaultFormat.Name;
            }
        }

        public DefaultFormatViewModel(DefaultFormat defaultFormat, OlapReport report)
        {
            // Null arguments fail here, before any field is set or the plugin is asked about the
            // subscription.
            Contract.RequiresNotNull(defaultFormat, "defaultFormat");
            Contract.RequiresNotNull(report, "report");

            this.DefaultFormat = defaultFormat;
            this.report = report;
            // The style editor gets the data formats this default format allows.
            this.FormatStyle = new FormatStyleViewModel(defaultFormat.FormatStyle, defaultFormat.AvailableDataFormats(), report, false);

            // The indexer is used, so a repeated key would overwrite the earlier icon instead of
            // throwing.
            defaultFormatIcons[DefaultFormatType.Column] = "pack://application:,,,/QuasaRia.UI.WPF;component/Resources/Icons/UserInterface/Formatting/Columns/edit_column-24.png";
            defaultFormatIcons[DefaultFormatType.LabelColumn] = "pack://application:,,,/QuasaRia.UI.WPF;component/Resources/Icons/UserInterface/Olap/Dimensions/Dimension.png";
            defaultFormatIcons[DefaultFormatType.ValueColumn] = "pack://application:,,,/QuasaRia.UI.WPF;component/Resources/Icons/UserInterface/Olap/Dimensions/measures-24.png";
            defaultFormatIcons[DefaultFormatType.DefaultColumnHeader] = "pack://application:,,,/QuasaRia.UI.WPF;component/Resources/Icons/UserInterface/Formatting/Defaults/column-headers-24.png";
            defaultFormatIcons[DefaultFormatType.PlanningInput] = "pack://application:,,,/QuasaRia.UI.WPF;component/Resources/Icons/UserInterface/Planning/planning-24.png";

            // Both flags start equal so SubscriptionStatusChanged is false until the user toggles
            // it.
            this.isSubscribedFromLibrary = LibraryPlugin.IsSubscribed(defaultFormat.Id, report);
            this.wasOriginallySubscribed = this.isSubscribedFromLibrary;
        }

        /// <summary>
        /// Order of the type checks matters only if one format type derives from another; the first
        /// match wins.
        /// </summary>
        public static DefaultFormatViewModel Create(DefaultFormat defaultFormat, OlapReport report)
        {
            // Only the format is checked here; a null report is rejected by the base constructor
            // of whichever editor is built.
            Contract.RequiresNotNull(defaultFormat, "defaultFormat");

            // The as cast yields null on a type mismatch, so control falls through to the next
            // check instead of throwing.
            DefaultColumnFormat defaultColumnFormat = defaultFormat as DefaultColumnFormat;
            if (defaultColumnFormat != null)
            {
                return new DefaultColumnFormatViewModel(defaultColumnFormat, report);
            }

            DefaultColumnHeaderFormat defaultColumnHeaderFormat = defaultFormat as DefaultColumnHeaderFormat;
            if (defaultColumnHeaderFormat != null)
            {
                return new DefaultColumnHeaderFormatViewModel(defaultColumnHeaderFormat, report);
            }

            DefaultRowFormat defaultRowFormat = defaultFormat as DefaultRowFormat;
            if (defaultRowFormat != null)
            {
                return new DefaultRowFormatViewModel(defaultRowFormat, report);
            }

            DefaultCellFormat defaultCellFormat = defaultFormat as DefaultCellFormat;
            if (defaultCellFormat != null)
            {
                return new DefaultCellFormatViewModel(defaultCellFormat, report);
            }

            // Any other DefaultFormat subtype has no editor and fails here.
            throw new NotImplementedException("Unknown type: " + defaultFormat.GetType().Name + ".");
        }

        /// <summary>
        /// Subclasses call this first, then write their own settings.
        /// </summary>
        public virtual void Save()
        {
            // Every concrete editor shown saves the style this way, even those that add nothing
            // else.
            FormatStyle.Save();
        }

        public void RegenerateLibraryObjectId()
        {
            // The new Id is read back from the format, so Id and LibraryObject report it right
            // away.
            DefaultFormat.RegenerateLibraryObjectId();
        }
    }
}
