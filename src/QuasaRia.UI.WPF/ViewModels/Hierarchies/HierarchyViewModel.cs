using QuasaRia.Core;
using QuasaRia.Core.CommonInterfaces;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Core.Settings;
using QuasaRia.Core.Validation;
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.UI.WPF.ViewModels.Hierarchies.Totals;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace QuasaRia.UI.WPF.ViewModels.Hierarchies
{
    [Description("Hierarchy")]
    public abstract class HierarchyViewModel : QuasaRiaViewModel, IDataErrorInfo, INameable, ICloneable
    {
        #region Fields
        protected OlapReport report;
        protected string nameValidationMessage;
        protected bool isActive;
        protected bool changed;
        protected bool isSubscribedFromLibrary;
        #endregion

        #region Abstract Methods
        /// <summary>
        /// Gets the hierarchy icon.
        /// </summary>
        /// <value>
        /// The hierarchy icon.
        /// </value>
        public abstract string HierarchyIcon { get; }

        /// <summary>
        /// Validates this hierarchy
        /// </summary>
        public abstract IEnumerable<ValidationMessage> Validate();

        /// <summary>
        /// Assembles the hierarchy.
        /// </summary>
        public abstract void AssembleHierarchy();

        /// <summary>
        /// Selects the hierarchy node within the interface that has a validation error
        /// </summary>
        /// <param name="vm">The validation message.</param>
        public abstract void SelectValidationErrorNode(ValidationMessage vm);
        #endregion

        #region Properties

        /// <summary>
        /// Gets the hierarchy.
        /// </summary>
        /// <value>
        /// The hierarchy.
        /// </value>
        public Hierarchy Hierarchy { get; private set; }

        /// <summary>
        /// Gets or sets the hierarchy name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        [TrackChangeProperty]
        public virtual string Name
        {
            // The name is read back from the unique name on every get, so SetName changes the name
            // only by rewriting Hierarchy.UniqueName.
            get { return NameUtils.ToName(Hierarchy.UniqueName); }
            set
            {
                string proposedValue;
                // SetName already raises Name when the value differs, so this second notification
                // repeats it; it is harmless, but any side effects hooked to Name run twice.
                if (SetName(value, out proposedValue))
                {
                    this.RaisePropertyChanged(() => Name);
                }
            }
        }

        /// <summary>
        /// Gets the hierarchy dimension's caption.
        /// </summary>
        public string DimensionCaption { get { return Hierarchy.GetDimension()?.Caption; } }

        /// <summary>
        /// Gets the validation message.
        /// </summary>
        /// <value>
        /// The validation message.
        /// </value>
        public string ValidationMessage
        {
            // The message is rebuilt on every read, and nothing caches it, so each call to
            // HasValidationErrors or Error calls GenerateValidationMessage again.
            get { return this.GenerateValidationMessage(); }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has validation errors.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has validation errors; otherwise, <c>false</c>.
        /// </value>
        public bool HasValidationErrors
        {
            get { return !string.IsNullOrWhiteSpace(ValidationMessage); }
        }

        /// <summary>
        /// Gets or sets the validation error.
        /// </summary>
        /// <value>
        /// The validation error.
        /// </value>
        public string NameValidationMessage
        {
            get { return this.nameValidationMessage; }
            set
            {
                if (value != this.nameValidationMessage)
                {
                    this.nameValidationMessage = value;
                    // Every property derived from the name message is raised here, because WPF
                    // bindings to ValidationMessage and HasValidationErrors have no other way to
                    // learn that they changed.
                    this.RaisePropertyChanged(() => NameValidationMessage);
                    this.RaisePropertyChanged(() => NameHasValidationErrors);
                    this.RaisePropertyChanged(() => ValidationMessage);
                    this.RaisePropertyChanged(() => HasValidationErrors);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has validation errors.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has validation errors; otherwise, <c>false</c>.
        /// </value>
        public bool NameHasValidationErrors
        {
            get { return !string.IsNullOrWhiteSpace(this.nameValidationMessage); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is active for the report.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is active; otherwise, <c>false</c>.
        /// </value>
        public bool IsActive
        {
            get { return this.isActive; }
            set
            {
                if (this.isActive != value)
                {
                    this.isActive = value;
                    this.RaisePropertyChanged(() => IsActive);
                }
            }
        }

        /// <summary>
        /// Gets an error message indicating what is wrong with this object. This property is read-only.
        /// </summary>
        public string Error { get { return ValidationMessage; } }

        /// <summary>
        /// Gets the error message for the property with the given name. This property is read-only.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string result = null;
                // Only "Name" reports an error through IDataErrorInfo. Every other property
                // returns null and so shows as valid in bindings.
                if (columnName == "Name")
                {
                    result = NameValidationMessage;
                }
                return result;
            }
        }


        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="HierarchyViewModel"/> has changed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if changed; otherwise, <c>false</c>.
        /// </value>
        public bool HasChanged
        {
            get
            {
                return this.changed;
            }

            set
            {
                // A plain set with no change notification, so a UI bound to HasChanged is not
                // refreshed when this is set or cleared.
                this.changed = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is subscribed from library.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is subscribed from library; otherwise, <c>false</c>.
        /// </value>
		public virtual bool IsSubscribedFromLibrary
        {
            get
            {
                return this.isSubscribedFromLibrary;
            }

            set
            {
                if (this.isSubscribedFromLibrary != value)
                {
                    this.isSubscribedFromLibrary = value;
                    this.RaisePropertyChanged(() => IsSubscribedFromLibrary);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [expand collapse enabled].
        /// </summary>
        /// <value>
        /// <c>true</c> if [expand collapse enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool ExpandCollapseEnabled
        {
            get
            {
                return this.Hierarchy.ExpandCollapseEnabled;
            }

            set
            {
                // The guard compares with the value stored on Hierarchy, so setting the same value
                // does not raise a notification.
                if (this.ExpandCollapseEnabled != value)
                {
                    this.Hierarchy.ExpandCollapseEnabled = value;
                    this.RaisePropertyChanged(() => ExpandCollapseEnabled);
                }
            }
        }

        /// <summary>
        /// Gets or sets the default expand/collapse behavior.
        /// </summary>
        /// <value>
        /// The default expand/collapse behavior.
        /// </value>
        public DefaultExpandCollapseBehavior DefaultExpandCollapseBehavior
        {
            get
            {
                return this.Hierarchy.DefaultExpandCollapseBehavior;
            }

            set
            {
                if (this.DefaultExpandCollapseBehavior != value)
                {
                    this.Hierarchy.DefaultExpandCollapseBehavior = value;
                    this.RaisePropertyChanged(() => DefaultExpandCollapseBehavior);
                }
            }
        }
        #endregion

        #region CanFindReplaceInCalcs

        /// <summary>
        /// This is read once, when the instance is created, and defaults to false when the setting
        /// is absent. A change to the setting shows only in view models created afterwards.
        /// </summary>
        public bool CanFindReplaceInCalcs { get; } = IocContainer.Instance.Get<IAppSettings>().Get<bool>("AdvancedFeaturesEnabled", false);

        #endregion

        #region CanRunHierarchyReport

        public bool CanRunHierarchyReport { get; set; } = true;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="HierarchyViewModel" /> class.
        /// </summary>
        /// <param name="report">The report.</param>
        /// <param name="hierarchy">The hierarchy.</param>
        public HierarchyViewModel(OlapReport report, Hierarchy hierarchy)
        {
            Contract.RequiresNotNull(report, "report");
            Contract.RequiresNotNull(hierarchy, "hierarchy");

            this.report = report;
            this.Hierarchy = hierarchy;
            // The initial active state comes from the report's HierarchiesPlugin. Later changes to
            // IsActive are stored only in this view model and are not written back here.
            this.isActive = report.PluginManager.Get<HierarchiesPlugin>().IsActive(hierarchy);
        }
        #endregion

        #region Methods

        public void UpdateUniqueName()
        {
            var dimension = this.Hierarchy.GetDimension();
            // If there is no dimension, the unique name is left as SetName built it.
            if (dimension != null)
            {
                // This rebuilds the unique name from the dimension and the current Name, so it
                // must run after any rename for the name and its parent to stay aligned.
                this.Hierarchy.UniqueName = dimension.CreateChildUniqueName(Name);
            }
        }

        /// <summary>
        /// Commits the changes to model.
        /// </summary>
        public virtual void CommitChangesToModel()
        {
            // update the unique name of the hierarchy to ensure it aligns to updated name.
            this.UpdateUniqueName();
        }

        /// <summary>
        /// Commits the changes to hierarchy for the current deployment.
        /// </summary>
        public virtual void CommitChangesToHierarchy()
        {
        }

        /// <summary>
        /// Called when the property on the object changed event was fired.
        /// </summary>
        public void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Once changed is true this check is skipped, so the flag stays set until HasChanged
            // is cleared. Only events from the three listed sender types are counted.
            if (!changed && (sender is HierarchyNodeViewModel || sender is AxisSubtotalsViewModel || sender is ParentChildHierarchyViewModel))
            {
                // GetProperty returns null for a property name that is not public, or for an empty
                // name, which WPF uses to mean "all properties". Attribute.IsDefined then throws
                // on that null.
                this.changed = Attribute.IsDefined(sender.GetType().GetProperty(e.PropertyName),
                    typeof(TrackChangePropertyAttribute)) ? true : false;
            }
        }

        /// <summary>
        /// Called when the collection changed event was fired.
        /// </summary>
        public void OnPropertyChanged(Object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any collection change marks the hierarchy dirty, whatever the action, including
            // Reset.
            this.changed = true;
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns></returns>
        public virtual object Clone()
        {
            // MemberwiseClone shares report and every other reference field. Only Hierarchy is
            // cloned deeply, so the clone can be renamed without touching the original's
            // hierarchy.
            var clone = (HierarchyViewModel)this.MemberwiseClone();
            clone.Hierarchy = (Hierarchy)this.Hierarchy.Clone();
            return clone;
        }

        /// <summary>
        /// Sets the hierarchy.
        /// </summary>
        /// <param name="hierarchy">The hierarchy.</param>
        public virtual void SetHierarchy(Hierarchy hierarchy)
        {
            Contract.RequiresNotNull(hierarchy, "hierarchy");

            this.Hierarchy = hierarchy;

            // Both properties are computed from Hierarchy, so they must be raised again whenever
            // Hierarchy is replaced.
            this.RaisePropertyChanged(() => Name);
            this.RaisePropertyChanged(() => DimensionCaption);
        }

        /// <summary>
        /// Sets the name.
        /// </summary>
        /// <param name="newName">The new name.</param>
        /// <param name="proposedValue">The proposed value.</param>
        /// <returns></returns>
        protected bool SetName(string newName, out string proposedValue)
        {
            // A null name becomes an empty string, so the blank check below handles null and empty
            // alike.
            proposedValue = newName?.RemoveInvalidCharacters() ?? string.Empty;
            // Comparing after invalid characters are removed means a name that only differs by
            // removed characters counts as unchanged and returns false.
            if (this.Hierarchy.UniqueName.ToName() != proposedValue)
            {
                // A blank name is still applied, giving a unique name ending in an empty bracketed
                // part. The error message flags it instead of blocking it.
                this.NameValidationMessage = string.IsNullOrWhiteSpace(proposedValue) ? "Name cannot be blank" : null;
                string dimUnique = this.Hierarchy.UniqueName.ToDimensionUniqueName();
                // For example, with dimension "[Account]" and name "Assets", the new unique name
                // is "[Account].[Assets]".
                var uniqueName = dimUnique + "." + proposedValue.EnsureSquareBrackets();
                this.Hierarchy.UniqueName = uniqueName;
                this.RaisePropertyChanged(() => Name);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Generate validation message for this instance
        /// </summary>
        /// <returns></returns>
        protected virtual string GenerateValidationMessage()
        {
            // Subclasses override this to add their own messages. Null or whitespace entries are
            // dropped when the messages are joined with line breaks.
            var messages = new[] { nameValidationMessage };
            return messages.JoinNonNullOrWhitespace(Environment.NewLine);
        }

        #endregion
    }
}
