/*
 * Base view models for report filter selections. SelectionViewModel wraps an ISelection, exposes
 * optional commands whose CanExecute results decide what the context menu offers, and raises
 * SelectionChanged on the UI dispatcher thread. The static Create factory picks a concrete view
 * model from the selection's runtime type, tested in a fixed order, and ControlType chooses the
 * control only for plain single-dimension and compound selections.
 * SingleDimensionSelectionViewModel keeps a typed reference to the selection next to the base
 * Selection property and renders it as expression text.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Controls;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Olap.Selections.Variables;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.Helpers.Selections;
using QuasaRia.UI.WPF.ViewModels.Selections.ControlTypes;
using QuasaRia.UI.WPF.ViewModels.Selections.Variables;
using QuasaRia.Core.Logging;

namespace QuasaRia.UI.WPF.ViewModels.Selections
{
    public abstract class SelectionViewModel : QuasaRiaViewModel
    {
        #region Commands

        public QuasaRia.UI.WPF.Helpers.Commands.RelayCommand RemoveSelectionCommand { get; set; }
        /// <summary>
        /// Each Can flag is false while its command is unset and otherwise asks the command with
        /// this view model as the parameter.
        /// </summary>
        public bool CanRemoveSelection => RemoveSelectionCommand?.CanExecute(this) ?? false;
        public QuasaRia.UI.WPF.Helpers.Commands.RelayCommand HideSelectionCommand { get; set; }
        public virtual bool CanHideSelection => HideSelectionCommand?.CanExecute(this) ?? false;
        public QuasaRia.UI.WPF.Helpers.Commands.RelayCommand AddSelectionToColumnsCommand { get; set; }
        public bool CanAddSelectionToColumns => AddSelectionToColumnsCommand?.CanExecute(this) ?? false;
        public QuasaRia.UI.WPF.Helpers.Commands.RelayCommand ViewFieldHelpCommand { get; set; }
        public bool CanViewFieldHelp => ViewFieldHelpCommand?.CanExecute(this) ?? false;
        /// <summary>
        /// The context menu is shown when at least one of the four commands can run for this view
        /// model.
        /// </summary>
        public bool ShowSelectionContextMenu => CanRemoveSelection || CanHideSelection || CanAddSelectionToColumns || CanViewFieldHelp;

        #endregion Commands

        #region Events

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        #endregion Events

        #region Public Properties

        public ISelection Selection { get; protected set; }

        /// <summary>
        /// Reads and writes go straight through to Selection, which must be set first; the property
        /// change is raised only when the value actually differs.
        /// </summary>
        public bool Visible
        {
            get => Selection.Visible;
            set
            {
                if (Visible != value)
                {
                    Selection.Visible = value;
                    RaisePropertyChanged(() => Visible);
                }
            }
        }

        /// <summary>
        /// The base type has no validation: the getter returns a new empty list on each read and
        /// the setter discards its value, so derived types override all three members together.
        /// </summary>
        public virtual IEnumerable<string> ValidationErrors
        {
            get => new List<string>();
            set { }
        }
        public virtual bool HasValidationErrors => false;
        public virtual string ValidationMessage => string.Empty;
        #endregion Public Properties

        private bool isLinked;

        public bool IsLinked
        {
            get => isLinked;
            set
            {
                if (isLinked != value)
                {
                    isLinked = value;
                    RaisePropertyChanged(() => IsLinked);
                }
            }
        }

        private string linkedFiltersInfo;

        public string LinkedFiltersInfo
        {
            get => linkedFiltersInfo;
            set
            {
                if (linkedFiltersInfo != value)
                {
                    linkedFiltersInfo = value;
                    RaisePropertyChanged(() => LinkedFiltersInfo);
                }
            }
        }

        #region Public Methods


        /// <summary>
        /// Virtual so derived types can add work around raising SelectionChanged.
        /// </summary>
        public virtual void NotifySelectionChanged()
        {
            InvokeSelectionChanged();
        }

        public Func<SelectionViewModel, string> WatermarkTextFunc { get; set; }
        public string WatermarkText
        {
            get
            {
                // With no function set the watermark is empty; the function receives this view
                // model so it can build the text from the current state.
                if (WatermarkTextFunc != null)
                {
                    return WatermarkTextFunc.Invoke(this);
                }
                return string.Empty;
            }
        }

        public abstract void Validate();
        public abstract void UpdateAvailableDimensions(IEnumerable<Dimension> dimensions);

        public event EventHandler CloneSelection;

        #endregion Public Methods

        #region Public Static Methods

        /// <summary>
        /// The variable-selection types are tested before SingleDimensionSelection and
        /// CompoundSelection, so if they derive from those types they still get their own view
        /// model; controlType and memberFilter are ignored for them. A null selection fails every
        /// test and throws NullReferenceException at GetType, and any other type throws
        /// NotImplementedException.
        /// </summary>
        public static SelectionViewModel Create(ISelection selection, OlapReport report, ControlType controlType = ControlType.TextBox, Func<Member, bool> memberFilter = null)
        {
            if (selection is AsOfDateVariableSelection asOfDateVariableSelection)
            {
                return new AsOfDateVariableSelectionViewModel(asOfDateVariableSelection, report);
            }

            if (selection is RelatedMemberVariableSelection relatedMemberVariableSelection)
            {
                return new RelatedMemberDimensionSelectionViewModel(relatedMemberVariableSelection, report);
            }

            if (selection is BucketingFixedDateVariableSelection bucketingFixedDateVariableSelection)
            {
                return new BucketingFixedDateDimensionSelectionViewModel(bucketingFixedDateVariableSelection, report);
            }

            if (selection is BOMPartVariableSelection bomPartVariableSelection)
            {
                return new BOMPartDimensionSelectionViewModel(bomPartVariableSelection, report);
            }

            if (selection is SingleDimensionSelection singleDimensionSelection)
            {
                return CreateSingleDimensionSelectionViewModel(report, controlType, singleDimensionSelection, memberFilter);
            }

            if (selection is CompoundSelection compoundSelection)
            {
                return CreateCompoundSelectionViewModel(report, controlType, compoundSelection);
            }

            throw new NotImplementedException($"Selection type {selection.GetType().Name} has not yet been implemented.");
        }

        #endregion Public Static Methods

        public override string ToString()
        {
            if (Selection != null)
            {
                return Selection.ToString();
            }

            return "None";
        }

        #region Private Methods

        /// <summary>
        /// Off the UI thread the method re-queues itself on the application dispatcher with
        /// BeginInvoke and returns, so the event fires later on the UI thread. Without a current
        /// Application it raises directly on the calling thread. The args read Selection at raise
        /// time, so a deferred raise reports the selection as it is then.
        /// </summary>
        private void InvokeSelectionChanged()
        {
            var dispatcher = default(System.Windows.Threading.Dispatcher);
            if (Application.Current != null)
            {
                dispatcher = Application.Current.Dispatcher;
            }
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new Action(InvokeSelectionChanged));
            }
            else
            {
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs
                {
                    Selection = Selection
                });
            }
        }
        
        private static SelectionViewModel CreateCompoundSelectionViewModel(OlapReport report, ControlType controlType, CompoundSelection compoundSelection)
        {
            // ControlType.None yields null instead of a view model, so callers of Create must
            // handle a null result.
            if (controlType == ControlType.None)
            {
                return default;
            }
            return new CompoundSelectionViewModel(report, compoundSelection);
        }

        private static SelectionViewModel CreateSingleDimensionSelectionViewModel(OlapReport report, ControlType controlType, SingleDimensionSelection singleDimensionSelection, Func<Member, bool> memberFilter)
        {
            // Only the text box view model receives the member filter; the radio button one
            // ignores it, None yields null and any other control type throws.
            return controlType switch
            {
                ControlType.TextBox => new TextBoxSelectionViewModel(singleDimensionSelection, report) { MemberFilter = memberFilter },
                ControlType.RadioButton => new RadioButtonSelectionViewModel(singleDimensionSelection, report),
                ControlType.None => default,
                _ => throw new NotImplementedException($"Control type {controlType} has not yet been implemented."),
            };
        }

        #endregion Private Methods

        /// <summary>
        /// Lets derived classes ask subscribers to copy this selection; nothing happens when no
        /// handler is attached.
        /// </summary>
        protected void CloneThisSelection()
        {
            CloneSelection?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Holds the same selection twice, as the base ISelection property and as the typed field;
    /// UpdateSelection is the single place that sets both, keeping them equal.
    /// </summary>
    public abstract class SingleDimensionSelectionViewModel : SelectionViewModel
    {
        #region Public Properties

        protected OlapReport report;
        protected Dimension dimension;
        protected bool expressionIsDirty = false;
        protected SingleDimensionSelection selection;

        /// <summary>
        /// Return if this filter has any items chosen.
        /// </summary>
        public bool IsEmpty => Selection.IsEmpty;

        public Dimension Dimension => dimension;

        public virtual string TextBoxToolTip => dimension.Caption;
        /// <summary>
        /// The base expression is rebuilt from the selection on every read and the setter discards
        /// input; text-editing subclasses override it.
        /// </summary>
        public virtual string Expression
        {
            get => ExpressionParser.ToExpression(selection);
            set { }
        }

        /// <summary>
        /// Selections on variable dimensions can never be hidden, even when HideSelectionCommand
        /// would allow it.
        /// </summary>
        public override bool CanHideSelection => base.CanHideSelection && selection.Dimension is not VariableDimension;

        #endregion Public Properties

        #region Constructor / Finalizer

        public SingleDimensionSelectionViewModel(SingleDimensionSelection selection, OlapReport report)
        {
            // Both arguments are checked before any field is assigned.
            Contract.RequiresNotNull(selection, "selection");
            Contract.RequiresNotNull(report, "report");

            this.report = report;

            // dimension keeps this value even if UpdateSelection later swaps in another selection.
            // UpdateSelection is virtual, so an override runs before the derived constructor body
            // and must not rely on fields that body sets.
            this.dimension = selection.Dimension;
            UpdateSelection(selection);
        }

        #endregion Constructor / Finalizer

        #region Public Methods

        public virtual void Clear()
        {
            // Clear notifies listeners itself, unlike SetSelectedMembers.
            Selection.Clear();
            NotifySelectionChanged();
        }

        /// <summary>
        /// Replaces the members rather than adding to them, and raises no SelectionChanged, so the
        /// caller must call NotifySelectionChanged when finished.
        /// </summary>
        public virtual void SetSelectedMembers(IEnumerable<Member> selectedMembers)
        {
            selection.ClearSelectedMembers();
            selection.AddRange(selectedMembers);
        }

        public virtual void UpdateSelection(ISelection selection)
        {
            this.Selection = selection;
            // The cast throws InvalidCastException for any ISelection that is not a
            // SingleDimensionSelection.
            this.selection = (SingleDimensionSelection)selection;
        }

        /// <summary>
        /// Left empty: a single-dimension selection keeps its one dimension whatever dimensions are
        /// available.
        /// </summary>
        public override void UpdateAvailableDimensions(IEnumerable<Dimension> dimensions)
        {
        }
        #endregion Public Methods
    }
}
