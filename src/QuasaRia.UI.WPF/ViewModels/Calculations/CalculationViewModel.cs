/*
 * Concrete calculation entry for a calculations list. It stores the calculation and exclusion
 * lists passed in, reads the selected dimension and members from the owning view model's dimension
 * and member list on every call, and runs full validation on demand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.DSLs;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Olap.Reports.Calculations;
using QuasaRia.Core.Olap.Reports.Calculations.Validation;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.UI.WPF.Helpers.FindReplace;
using QuasaRia.UI.WPF.ViewModels.Generic.Members;
using QuasaRia.UI.WPF.ViewModels.Hierarchies.Totals;

namespace QuasaRia.UI.WPF.ViewModels.Calculations
{
  public class CalculationViewModel : CalculatedMemberViewModel, ISearchableViewModel
  {
    /// <summary>
    /// Set to true by the constructor; each change raises a notification.
    /// </summary>
    private bool canDelete;

    /// <summary>
    /// Plain auto-property: setting it raises no change notification.
    /// </summary>
    public bool IsSelected { get; set; }

    public bool CanDelete
    {
      get { return canDelete; }
      set
      {
        if (canDelete != value)
        {
          canDelete = value;
          this.RaisePropertyChanged(() => this.CanDelete);
        }
      }
    }

    #region Constructor

    public CalculationViewModel(OlapReport report, CalculatedMember calculatedMember, CalculationsBaseViewModel calculationsViewModel, SubtotalsViewModel subtotalsViewModel, bool advancedFeaturesEnabled, Func<IEnumerable<CalculatedMember>> allCalculationsFunc, Func<IEnumerable<Core.Olap.Elements.Members.Member>> exclusionsFunc) :
      base(report, calculatedMember, subtotalsViewModel, advancedFeaturesEnabled)
    {
      Contract.RequiresNotNull(calculationsViewModel, "calculationsViewModel");
      Contract.RequiresNotNull(allCalculationsFunc, "allCalculationsFunc");
      Contract.RequiresNotNull(exclusionsFunc, "exclusionsFunc");

      this.AllCalculationsFunc = allCalculationsFunc;
      this.ExclusionsFunc = exclusionsFunc;
      // Lambdas instead of captured values, so each read sees the list's current selection.
      this.SelectedDimensionFunc = () => calculationsViewModel.DimensionAndMemberListViewModel.SelectedDimension;
      this.SelectedMembersFunc = () => calculationsViewModel.DimensionAndMemberListViewModel.SelectedMembers;
      this.CanDelete = true;
    }

    #endregion Constructor

    #region Public Methods

    public override void Validate()
    {
      var allCalcs = AllCalculationsFunc();
      var calcValidator = new CalculatedMemberValidator(report, allCalcs, null);
      // Runs the full synchronous validation of the calculated member, unlike the delayed
      // expression-only check queued on edits.
      var validationMessages = calcValidator.Validate(CalculatedMember, false);

      // No messages sets null, meaning no expression errors; otherwise the messages are joined one
      // per line.
      ExpressionValidationMessage = validationMessages.Any() ? validationMessages.JoinNonNullOrWhitespace(Environment.NewLine) : null;
    }

    #endregion
  }
}
