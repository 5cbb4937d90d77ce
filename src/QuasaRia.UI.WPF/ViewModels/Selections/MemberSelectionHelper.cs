/*
 * Opens a modal dialog where the user picks members of one dimension, and returns the members they
 * confirmed. SelectMembersWithDialog builds a date picker view model when the dimension's data
 * source type is DateTime, and a general member selection view model for any other type.
 * ShowModalView then creates the view model's control and shows it through the UIFactory taken
 * from the IoC container, with the view model's Validate as the check. It reads the picked members
 * only when the dialog is confirmed. Both builders pass the settings' current members, selection
 * mode and advisory messages on to the view model they return.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.SharedClientServices.MemberSelection;
using QuasaRia.Core.Extensions;
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.Core.Reports.Olap.Plugins;

namespace QuasaRia.UI.WPF.ViewModels.Selections
{
    public static class MemberSelectionHelper
    {
        public static bool SelectMembersWithDialog(SelectMembersSettings selectMembersSettings, out IEnumerable<Member> selectedMembers)
        {
            ISelectMembersViewModel viewModel;
            ResizeMode resizeMode;
            // The test is exact type equality, so a nullable DateTime source type falls through to
            // the general picker; date pickers get a fixed-size window and all others a resizable
            // one.
            if (selectMembersSettings.Dimension.DataSourceDataType == typeof(System.DateTime))
            {
                viewModel = CreateDateMemberSelectionViewModel(selectMembersSettings);
                resizeMode = ResizeMode.NoResize;
            }
            else
            {
                viewModel = CreateMemberSelectionViewModel(selectMembersSettings);
                resizeMode = ResizeMode.CanResize;
            }
            return ShowModalView(viewModel, out selectedMembers, resizeMode);
        }

        private static bool ShowModalView(ISelectMembersViewModel viewModel, out IEnumerable<Member> selectedMembers, ResizeMode resizeMode)
        {
            // The out value stays null when the dialog is cancelled, so callers must check the
            // returned bool before using selectedMembers.
            selectedMembers = null;
            var control = viewModel.CreateUserControl();
            string dialogTitle = viewModel.GetDialogTitle();
            bool result = IocContainer.Instance.Get<UIFactory>()
                                                 .ShowModalView(control, dialogTitle, viewModel.Validate, null, resizeMode);
            if (result)
            {
                // ToList runs the selection once, so the caller gets a fixed list rather than a
                // query that runs again on each enumeration.
                selectedMembers = viewModel.GetSelectedMembers().ToList();
            }

            return result;
        }

        private static DateMemberSelectionViewModel CreateDateMemberSelectionViewModel(SelectMembersSettings selectMembersSettings)
        {
            // The parser adds no missing members, reads no members from the database and refuses
            // an empty expression, so date expressions typed in the picker are checked as typed.
            var expressionParser = new ExpressionParser(ExpressionParserConfiguration.CreateFromReport(selectMembersSettings.Report, false, false, false));
            var vm = new DateMemberSelectionViewModel(selectMembersSettings.Dimension, selectMembersSettings.CurrentSelectedMembers, selectMembersSettings.SelectionMode, expressionParser)
            {
                IsAsOfDateEnabled = selectMembersSettings.Report.PluginManager.GetIfExists<VariablesPlugin>()?.AsOfDateMember() != null
            };
            vm.AdvisoryMessages.AddRange(selectMembersSettings.AdvisoryMessages);
            return vm;
        }

        private static MemberSelectionViewModel CreateMemberSelectionViewModel(SelectMembersSettings memberSelectionSettings)
        {
            var viewModel = new MemberSelectionViewModel(memberSelectionSettings.Report, memberSelectionSettings.Dimension,memberSelectionSettings.CurrentSelectedMembers)
            {
                MemberSelectionMode = memberSelectionSettings.SelectionMode
            };
            // The filter is only replaced when one is supplied; otherwise the view model keeps the
            // filter it was built with.
            if (memberSelectionSettings.MemberFilter != null)
            {
                viewModel.MemberFilter = memberSelectionSettings.MemberFilter;
            }
            if (memberSelectionSettings.RefreshMembersOverrideAction != null)
            {
                // Replaces the view model's refresh command with one that casts its parameter to
                // RefreshMembersEventArgs and hands it to the override action.
                viewModel.RefreshMembersCommand = new Helpers.Commands.RelayCommand("Refresh Members", new Core.Security.ClaimTypes.ClaimTypes().Unsecured, (p) => memberSelectionSettings.RefreshMembersOverrideAction((RefreshMembersEventArgs)p));
            }
            viewModel.AdvisoryMessages.AddRange(memberSelectionSettings.AdvisoryMessages);
            return viewModel;
        }
    }
}
