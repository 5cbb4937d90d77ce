/*
 * Backs an editor for a calculated member's expression. Buttons and selections insert text at the
 * caret, and every edit starts a delayed check of the expression. Derived classes supply the
 * selection and calculation lists through the public Func fields, and they implement validation,
 * commit and the override action. Typing writes straight into CalculatedMember.DefaultExpression
 * and sets the feedback to its pending state. It then queues a validation that runs 250 ms later,
 * unless another edit cancels it first. The subtotal and grandtotal buttons turn the report's
 * active subtotal hierarchy into rollup member names, which are inserted the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.DSLs;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Olap.Elements.Members.Hierarchies;
using QuasaRia.Core.Olap.Library;
using QuasaRia.Core.Olap.Reports.Calculations;
using QuasaRia.Core.Olap.Reports.Calculations.Validation;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Validation;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.Helpers.FindReplace;
using QuasaRia.UI.WPF.Helpers.Library;
using QuasaRia.UI.WPF.Helpers.Validation;
using QuasaRia.UI.WPF.ViewModels.Generic.Dimensions.DimensionTreeView;
using QuasaRia.UI.WPF.ViewModels.Generic.Members;
using QuasaRia.UI.WPF.ViewModels.Hierarchies.Totals;
using QuasaRia.UI.WPF.ViewModels.Library;
using QuasaRia.UI.WPF.Views.Calculations;

namespace QuasaRia.UI.WPF.ViewModels.Calculations
{
  public abstract class CalculationBuilderViewModel : QuasaRiaViewModel, ILibraryObjectViewModel
  {
    /// <summary>
    /// Debounce delay in milliseconds. An edit made within 250 ms of the previous one cancels the
    /// earlier pending validation, so only the last edit of a burst is checked.
    /// </summary>
    private const int ValidationTaskDelay = 250;

    protected OlapReport report;
    /// <summary>
    /// Three states drive ParserFeedback: an empty string means a check is pending, null means the
    /// expression passed, and any other text is the error to show.
    /// </summary>
    protected string expressionValidationMessage;

    /// <summary>
    /// Character range of the first parser error that names a token, used for highlighting; null
    /// when there is none.
    /// </summary>
    private (int StartIndex, int EndIndex)? expressionValidationErrorLocation;
    /// <summary>
    /// Source for the most recently queued validation; on every edit the previous one is cancelled
    /// and this is replaced under syncRoot.
    /// </summary>
    private CancellationTokenSource expressionValidationTaskTokenSource;
    private int caretIndex;
    /// <summary>
    /// Serializes replacement of the token source and the body of each validation continuation.
    /// </summary>
    private object syncRoot = new object();
    private SubtotalsViewModel subtotalsViewModel;
    /// <summary>
    /// Maps each dimension that has a level on either axis of the subtotal hierarchy to that level.
    /// It stays empty when no subtotals view model is given; CanAddSubtotal only checks its keys.
    /// </summary>
    private Dictionary<Dimension, Level> levelsByDimension = new Dictionary<Dimension, Level>();

    protected abstract string GenerateValidationMessage();
    public abstract void CommitChanges();
    public abstract void Validate();

    #region Properties
    public CalculatedMember CalculatedMember { get; set; }

    public virtual string Name
    {
      get => CalculatedMember?.Name;
      // Assignments are discarded; unless a derived class overrides this, the name comes from the
      // calculated member.
      set { }
    }

    /// <summary>
    /// These delegates are invoked on every read by SelectedMembers, SelectedDimension,
    /// IsDependentOnTotalData and validation, so results follow the current selection and list.
    /// They must be assigned before those members are used, because invoking an unassigned delegate
    /// throws.
    /// </summary>
    public Func<IEnumerable<CalculatedMember>> AllCalculationsFunc;
    public Func<IEnumerable<Member>> ExclusionsFunc;
    public Func<DimensionViewModel> SelectedDimensionFunc;
    public Func<IEnumerable<MemberViewModel>> SelectedMembersFunc;
    
    public IEnumerable<MemberViewModel> SelectedMembers => SelectedMembersFunc();
    public bool SelectedCalcChangeUIUpdating { get; set; }

    public string DimensionCaption => ((Member)CalculatedMember).Dimension?.Caption;

    public virtual string Expression
    {
      get => CalculatedMember.DefaultExpression.Expression;
      set
      {
        // An unchanged value neither clears the feedback nor queues validation.
        if (Expression != value)
        {
          // The empty string marks the check as pending, shown as "Validating...", until the
          // queued validation replaces it with null or the error text.
          this.ExpressionValidationMessage = "";
          this.CalculatedMember.DefaultExpression.Expression = value;
          this.QueueExpressionValidationTask();
          this.RaisePropertyChanged(() => this.Expression);
          // Visibility of the recalculate option depends on whether the expression divides by
          // members, so it is re-read after each edit.
          this.RaisePropertyChanged(() => this.RecalculateAfterHierarchies);
          this.RaisePropertyChanged(() => this.RecalculateAfterHierarchiesVisible);
        }
      }
    }

    public virtual bool RecalculateAfterHierarchies
    {
      get => CalculatedMember.RecalculateAfterHierarchies;
      set
      {
        if (CalculatedMember.RecalculateAfterHierarchies != value)
        {
          CalculatedMember.RecalculateAfterHierarchies = value;
          RaisePropertyChanged(() => RecalculateAfterHierarchies);
        }
      }
    }

    protected bool wasOriginallySubscribed = false;
    protected bool isSubscribedFromLibrary = false;

    public DimensionViewModel SelectedDimension => SelectedDimensionFunc();

    public virtual bool SelectedDimensionCanRetrieveValues
    {
      get
      {
        var canRetrieve = false;

        // Only dimensions whose source data type is allowed as a tuple value can be read with
        // .Value; with no selected dimension the answer is false.
        if (SelectedDimension != null)
          canRetrieve = TupleValueMember.IsAllowedTupleValueMemberDataType(this.SelectedDimension.Dimension.DataSourceDataType);

        return canRetrieve;
      }
    }

    public virtual bool SelectedDimensionCanRetrieveAllSelectedItems => SelectedDimension != null;

    public virtual int CalculationPriority
    {
      get => CalculatedMember.CalculationPriority;
      set
      {
        if (CalculationPriority != value)
        {
          CalculatedMember.CalculationPriority = value;
          RaisePropertyChanged(() => CalculationPriority);
        }
      }
    }

    public bool AdvancedFeaturesEnabled { get; private set; }

    /// <summary>
    /// The option is offered only when four things hold: the expression has a division with member
    /// operands, the owner is not a hierarchy, the calculation does not depend on total data, and
    /// conditional calculations are enabled. Each read calls AllCalculationsFunc through
    /// IsDependentOnTotalData.
    /// </summary>
    public bool RecalculateAfterHierarchiesVisible => CalculatedMember.ContainsDivisionWithMemberOperands() && !CalculatedMember.Owner.IsOwnedByHierarchy() && !IsDependentOnTotalData() && EnableConditionalCalculations;

    public bool IsDependentOnTotalData()
    {
      var allCalcs = AllCalculationsFunc();
      return CalculatedMember.IsDependentOnTotalData(allCalcs, report);
    }

    public string ValidationMessage => GenerateValidationMessage();
    public bool HasValidationErrors => !string.IsNullOrWhiteSpace(ValidationMessage);

    public string ExpressionValidationMessage
    {
      get => expressionValidationMessage;
      set
      {
        if (value != expressionValidationMessage)
        {
          expressionValidationMessage = value;
          RaisePropertyChanged(() => this.ExpressionValidationMessage);
          RaisePropertyChanged(() => this.ExpressionHasValidationErrors);
          RaisePropertyChanged(() => this.ValidationMessage);
          RaisePropertyChanged(() => this.HasValidationErrors);
          RaisePropertyChanged(() => this.ParserFeedback);
          RaisePropertyChanged(() => this.Expression);
        }
      }
    }

    public bool ExpressionHasValidationErrors => !string.IsNullOrWhiteSpace(this.expressionValidationMessage);

    public string ParserFeedback
    {
      get
      {
        // Pending and error states are returned here; only a null message falls through to the
        // success text.
        if (this.ExpressionValidationMessage != null)
          return this.ExpressionValidationMessage == string.Empty
            ? "Validating..."
            : this.ExpressionValidationMessage;

        // Falls back to "Unknown" when the member or its dimension is missing.
        return "Expression is OK." + Environment.NewLine + "Dimension: " + (((Member)CalculatedMember)?.Dimension?.CaptionOrName ?? "Unknown");
      }
    }

    public bool HasValidationErrorLocation => ExpressionValidationErrorLocation.HasValue;

    public (int StartIndex, int EndIndex)? ExpressionValidationErrorLocation
    {
      get => expressionValidationErrorLocation;
      // Only HasValidationErrorLocation is announced; bindings to this property itself are not
      // notified.
      private set
      {
        expressionValidationErrorLocation = value;
        RaisePropertyChanged("HasValidationErrorLocation");
      }
    }

    public string Error => ValidationMessage;

    public int CaretIndex
    {
      set
      {
        if (CaretIndex != value)
        {
          // Any caret change clears SelectedCalcChangeUIUpdating, including the moves made by
          // InsertAtCaret and the initial value set in the constructor.
          SelectedCalcChangeUIUpdating = false;
          caretIndex = value;
          RaisePropertyChanged(() => CaretIndex);
        }
      }
      get => caretIndex;
    }

    public bool IsSubscribedFromLibrary
    {
      get => isSubscribedFromLibrary;
      set
      {
        if (IsSubscribedFromLibrary != value)
        {
          isSubscribedFromLibrary = value;
          RaisePropertyChanged(() => IsSubscribedFromLibrary);
        }
      }
    }

    /// <summary>
    /// True when the current subscription flag differs from wasOriginallySubscribed.
    /// </summary>
    public bool SubscriptionStatusChanged => !(wasOriginallySubscribed == this.isSubscribedFromLibrary);
    public Guid Id => CalculatedMember.Id;
    public ILibraryObject LibraryObject => CalculatedMember;
    public RelayCommand AddSubtotalCommand { get; private set; }
    public RelayCommand AddGrandtotalCommand { get; private set; }
    public RelayCommand InsertPlusSignCommand { get; private set; }
    public RelayCommand InsertMinusSignCommand { get; private set; }
    public RelayCommand InsertMultiplicationSignCommand { get; private set; }
    public RelayCommand InsertDivisionSignCommand { get; private set; }
    public RelayCommand InsertColonCommand { get; private set; }
    public RelayCommand InsertLeftBracketCommand { get; private set; }
    public RelayCommand InsertRightBracketCommand { get; private set; }
    public RelayCommand OverrideCommand { get; private set; }
    public RelayCommand InsertDimensionValueCommand { get; protected set; }
    public RelayCommand InsertAllSelectedValuesCommand { get; protected set; }
    public RelayCommand InsertSelectedMemberCommand { get; protected set; }
    /// <summary>
    /// Read in the constructor to compute AdvancedFeaturesEnabled, and by
    /// RecalculateAfterHierarchiesVisible; returning false turns both off.
    /// </summary>
    public virtual bool EnableConditionalCalculations => true;

    #endregion Properties

    #region Constructor

    public CalculationBuilderViewModel(OlapReport report, CalculatedMember calculatedMember, SubtotalsViewModel subtotalsViewModel, bool advancedFeaturesEnabled)
    {
      Contract.RequiresNotNull(report, "report");
      Contract.RequiresNotNull(calculatedMember, "calculatedMember");

      this.report = report;
      this.CalculatedMember = calculatedMember;
      this.subtotalsViewModel = subtotalsViewModel;

      // Down-axis levels are loaded first and across-axis levels then overwrite them, so for a
      // dimension on both axes the across-axis level is kept.
      if (subtotalsViewModel != null)
      {
        var subtotalHierarchy = subtotalsViewModel.SubtotalHierarchy;
        levelsByDimension = subtotalHierarchy.DownAxisLevels.ToUniqueDictionary(l => l.Dimension);
        foreach (var level in subtotalHierarchy.AcrossAxisLevels)
          levelsByDimension[level.Dimension] = level;
      }

      // Advanced features need both the caller's flag and EnableConditionalCalculations.
      AdvancedFeaturesEnabled = advancedFeaturesEnabled && EnableConditionalCalculations;

      var claims = new Core.Security.ClaimTypes.ReportDesign.Calculations.CalculationClaimTypes();

      InsertPlusSignCommand = new RelayCommand("+", claims.Unsecured, p => InsertAtCaret("+"));
      InsertMinusSignCommand = new RelayCommand("-", claims.Unsecured, p => InsertAtCaret("-"));
      InsertMultiplicationSignCommand = new RelayCommand("*", claims.Unsecured, p => InsertAtCaret("*"));
      InsertDivisionSignCommand = new RelayCommand("/", claims.Unsecured, p => InsertAtCaret("/"));

      InsertLeftBracketCommand = new RelayCommand("(", claims.Unsecured, p => InsertAtCaret("("));
      InsertRightBracketCommand = new RelayCommand(")", claims.Unsecured, p => InsertAtCaret(")"));

      InsertColonCommand = new RelayCommand(":", claims.Unsecured, p => InsertAtCaret(":"));
      // These can-execute checks read the current selection through the delegates each time they
      // are evaluated.
      InsertDimensionValueCommand = new RelayCommand("Insert Dimension Value", claims.Unsecured, p => InsertDimensionValue(), p => CanInsertDimensionValue());
      InsertAllSelectedValuesCommand = new RelayCommand("Insert All Selected Values", claims.Unsecured, p => InsertAllSelectedValues(), p => SelectedDimension != null);
      InsertSelectedMemberCommand = new RelayCommand("Insert Selected Member", claims.Unsecured, p => InsertSelectedMember(),
              p => SelectedMembers != null && SelectedMembers.Any());

      AddSubtotalCommand = new RelayCommand("Use Subtotal", claims.Unsecured, p => AddSubtotal(), p => CanAddSubtotal());
      AddGrandtotalCommand = new RelayCommand("Use Grandtotal", claims.Unsecured, p => AddGrandtotal(), p => CanAddGrandtotal());

      OverrideCommand = new RelayCommand("Override Calculation", claims.Unsecured, p => ConditionalCalculations());
      // Starting the caret at the end makes the first inserted token append to the existing
      // expression.
      CaretIndex = calculatedMember.DefaultExpression.Expression.Length;
    }

    #endregion

    protected abstract void ConditionalCalculations();

    public void InsertDimensionValue()
    {
      // Relies on the command's can-execute having found a selected dimension with a retrievable
      // data type.
      InsertAtCaret(SelectedDimensionFunc().Dimension.UniqueName + ".Value");
    }

    public bool CanInsertDimensionValue()
    {
      return SelectedDimensionCanRetrieveValues;
    }

    private void InsertAllSelectedValues()
    {
      InsertAtCaret(SelectedDimensionFunc().Dimension.UniqueName + ".AllSelected");
    }

    public void InsertSelectedMember()
    {
      // Only the first selected member is used. Its reference is built from its dimension and code
      // value, and an empty string is inserted when that yields null.
      var member = SelectedMembersFunc().First().Member;
      InsertAtCaret(member.Dimension.CreateChildUniqueName(member.CodeValue.GetValueAsString()) ?? "");
    }

    /// <summary>
    /// Worked example: expression "A+B" with caret 1 and value "*" gives "A*+B" and caret 2. A
    /// caret past the end appends instead. Assigning Expression also queues validation.
    /// </summary>
    public void InsertAtCaret(string value)
    {
      int index = CaretIndex;
      string fullExpression = this.Expression;

      if (index <= fullExpression.Length)
        fullExpression = fullExpression.Insert(index, value);
      else
        fullExpression += value;

      this.Expression = fullExpression;
      // Moves the caret past the inserted text so consecutive inserts follow each other.
      CaretIndex = index + value.Length;
    }

    public void RegenerateLibraryObjectId()
    {
      this.CalculatedMember.RegenerateLibraryObjectId();
    }

    private void QueueExpressionValidationTask()
    {
      lock (syncRoot)
      {
        if (expressionValidationTaskTokenSource != null)
        {
          // Cancelling the previous source stops its delayed continuation if it has not started
          // yet, so a burst of edits is validated once.
          expressionValidationTaskTokenSource.Cancel(false);
        }
        
        expressionValidationTaskTokenSource = new CancellationTokenSource();
      }
      
      Task.Delay(ValidationTaskDelay).ContinueWith(t =>
      {
        lock (syncRoot)
        {
          // Reads the current field, which holds the source of the most recently queued
          // validation.
          if (expressionValidationTaskTokenSource.Token.IsCancellationRequested)
            return;
          
          // Captured for the log message in case validation throws.
          var calculatedMemberUnderParse = CalculatedMember.DefaultExpression.Expression;
          
          try
          {
            // Builds a fresh validator on each run from the report and the current calculations
            // list.
            var calcValidator = new CalculatedMemberValidator(report, AllCalculationsFunc(), null);
            var displayValidationMessages = calcValidator.ValidateExpression(CalculatedMember);

            var mergedMessage = displayValidationMessages.Select(m => m.Message).JoinNonNullOrWhitespace(Environment.NewLine);
            // Empty or whitespace-only joined text becomes null, which ParserFeedback shows as the
            // OK text; either way the pending state set by the Expression setter ends here.
            this.ExpressionValidationMessage = string.IsNullOrWhiteSpace(mergedMessage) ? null : mergedMessage;

            // Only parser exceptions that name a token give a location; the first such one is used
            // and any others are ignored.
            var dslParserException = 
              displayValidationMessages
              .Select(m => m.Exception)
              .OfType<DslParserException>()
              .Where(e => e.TokenName != null)
              .FirstOrDefault();
            // Null clears any earlier highlight when no located parser error remains.
            this.ExpressionValidationErrorLocation = dslParserException != null 
              ? (dslParserException.StartIndex, dslParserException.EndIndex) 
              : ((int StartIndex, int EndIndex)?)null;
          }
          catch (Exception ex)
          {
            // Any failure during validation is logged at debug level and its message becomes the
            // expression error, so the pending state does not linger.
            var logger = IocContainer.Instance.Get<IOldLogger>();
            logger.Debug<CalculatedMemberValidator>("Could not parse calculation expression: " + calculatedMemberUnderParse + ".", ex);
            this.ExpressionValidationMessage = ex.Message;
          }
        }
      }, expressionValidationTaskTokenSource.Token);
    }

    #region Subtotal Actions

    private bool CanAddSubtotal()
    {
      // Needs an active subtotal hierarchy, at least one selected member, and the first selected
      // member's dimension among the levels mapped in the constructor.
      var hasValidSubtotalSelected = (subtotalsViewModel?.SubtotalHierarchy != null) && (SelectedMembers?.Any() ?? false);

      if (hasValidSubtotalSelected)
        hasValidSubtotalSelected = levelsByDimension.ContainsKey(SelectedMembers.First().Member.Dimension);
      
      return hasValidSubtotalSelected;
    }

    private bool CanAddGrandtotal()
    {
      var hasSubtotalHierarchy = false;
      if (subtotalsViewModel != null)
        hasSubtotalHierarchy = subtotalsViewModel.SubtotalHierarchy?.GetDimension() != null;
      
      return hasSubtotalHierarchy;
    }

    private void AddSubtotal()
    {
      if (subtotalsViewModel == null || !(SelectedMembers?.Any() ?? false))
        return;
      
      var member = SelectedMembers.First().Member;
      // Reloads the member from the report schema by its unique name in the report's cube before
      // the rollup is built.
      member = report.Schema.GetMember(report.CubeUniqueName, member.Dimension.CreateChildUniqueName(member.CodeValue.GetValueAsString()), true);
      RollupMember rollupMember = null;

      var hierarchy = subtotalsViewModel.SubtotalHierarchy;
      // Only a down-axis level yields a row rollup member to insert. A member whose dimension is
      // on neither axis gets a message box, and nothing is inserted.
      var rowLevel = hierarchy.DownAxisLevels.FirstOrDefault(l => l.Dimension == member.Dimension);
      var columnLevel = hierarchy.AcrossAxisLevels.FirstOrDefault(l => l.Dimension == member.Dimension);

      if (rowLevel != null)
      {
        rollupMember = new RowRollupMember(member, rowLevel);
      }
      else if (columnLevel == null)
      {
        var message = "You can only work with subtotals currently active in the report";
        IocContainer.Instance.Get<UIFactory>().ShowMessageBox(message, "Calculations on Subtotals", MessageBoxButton.OK, MessageBoxImage.Hand);
      }

      if (rollupMember != null)
        InsertAtCaret(rollupMember.UniqueName);
    }

    private void AddGrandtotal()
    {
      // Reached through AddGrandtotalCommand, whose can-execute already requires
      // subtotalsViewModel to be set.
      if (subtotalsViewModel.SubtotalHierarchy == null)
        return;
      
      // Wraps the down-axis All member of the subtotal hierarchy as a row rollup member, whose
      // unique name is inserted.
      RollupMember rollupMember = new RowRollupMember(subtotalsViewModel.SubtotalHierarchy.DownAxisAllMember);
      if (rollupMember != null)
        InsertAtCaret(rollupMember.UniqueName);
    }

    #endregion Subtotal Actions
  }
}
