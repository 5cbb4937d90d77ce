/*
 * Runs a find-and-replace dialog over a sequence of ISearchAndReplaceAction items, looking for one
 * OLAP element and replacing it with another. The element is either a dimension or a member of the
 * chosen dimension. The constructor creates one enumerator over the items, and FindNext, Replace
 * and ReplaceAll all move that shared cursor, so Replace edits whichever item the last search
 * stopped on. The pick dialogs read the report, so SetReport must be called before any item is
 * selected. The last find and replace items are restored from IFindAndReplaceSettings and written
 * back there by SaveSettings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using QuasaRia.Core.Helpers;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.SharedClientServices.MemberSelection;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.Helpers.FindReplace;
using QuasaRia.UI.WPF.ViewModels.Generic.Dimensions.DimensionTreeView;
using QuasaRia.UI.WPF.ViewModels.Selections;
using QuasaRia.UI.WPF.Views.Generic.Dimensions;

namespace QuasaRia.UI.WPF.ViewModels.FindReplace
{
	public class FindReplaceViewModel : QuasaRiaViewModel
	{
		public RelayCommand FindNextCommand { get; set; }
		public RelayCommand ReplaceCommand { get; set; }
		public RelayCommand ReplaceAllCommand { get; set; }
		public RelayCommand SelectDimensionCommand { get; set; }
		public RelayCommand SelectFindItemCommand { get; set; }
		public RelayCommand SelectReplaceItemCommand { get; set; }

		/// <summary>
		/// Receives each match that FindNext stops on, so the host can select it.
		/// </summary>
		Action<ISearchAndReplaceAction> selectionCallback;
		IEnumerable<ISearchAndReplaceAction> items;
		/// <summary>
		/// This is the single cursor shared by every search command, and its Current is the item
		/// that Replace edits. Reset after a failed search makes the next search start again from
		/// the first item.
		/// </summary>
		IEnumerator<ISearchAndReplaceAction> enumerator;

		OlapReport report;
		Dimension dimension;
		public Dimension Dimension
		{
			get => dimension;
			set
			{
				if (dimension != value)
				{
					dimension = value;
					RaisePropertyChanged(() => Dimension);
				}
			}
		}

		/// <summary>
		/// Member mode is the default, and the constructor switches to dimension mode when the
		/// saved find item is not a Member.
		/// </summary>
		bool selectMembers = true;
		public bool SelectMembers
		{
			get => selectMembers;
			set
			{
				// Changing mode clears both picks, because an element chosen in one mode is the
				// wrong kind for the other.
				if (selectMembers != value)
				{
					selectMembers = value;
					FindItem = null;
					ReplaceItem = null;
					RaisePropertyChanged(() => FindItem);
					RaisePropertyChanged(() => ReplaceItem);
					RaisePropertyChanged(() => SelectMembers);
					RaisePropertyChanged(() => NotSelectMembers);
					RaisePropertyChanged(() => HasFindItem);
					RaisePropertyChanged(() => HaveFindAndReplaceItems);
				}
			}
		}

		public bool NotSelectMembers
		{
			get => !selectMembers;
			set
			{
				// This acts only when the new value differs from the current NotSelectMembers. It
				// seeds the find item with the chosen dimension and clears the replace item.
				if (selectMembers == value)
				{
					selectMembers = !value;
					FindItem = dimension;
					ReplaceItem = null;
					RaisePropertyChanged(() => FindItem);
					RaisePropertyChanged(() => ReplaceItem);
					RaisePropertyChanged(() => SelectMembers);
					RaisePropertyChanged(() => NotSelectMembers);
					RaisePropertyChanged(() => HasFindItem);
					RaisePropertyChanged(() => HaveFindAndReplaceItems);
				}
			}
		}

		OlapElement findItem;
		public OlapElement FindItem
		{
			get => findItem;
			set
			{
				// Unlike Dimension, this has no equality check, so every assignment raises all
				// three notifications.
				findItem = value;
				RaisePropertyChanged(() => FindItem);
				RaisePropertyChanged(() => HasFindItem);
				RaisePropertyChanged(() => HaveFindAndReplaceItems);
			}
		}

		public string FindText
		{
			get
			{
				// Needs a find item, since findItem.UniqueName is read before the Member check.
				// Members are matched by their expression, and other elements by their unique
				// name.
				string uniqueName = findItem.UniqueName;
				if (findItem is Member)
				{
					uniqueName = ((Member)findItem).ToExpression();
				}
				return uniqueName;
			}
		}

		public bool HasFindItem
		{
			get => findItem != null;
		}

		OlapElement replaceItem;
		public OlapElement ReplaceItem
		{
			get => replaceItem;
			set
			{
				replaceItem = value;
				RaisePropertyChanged(() => ReplaceItem);
				RaisePropertyChanged(() => HaveFindAndReplaceItems);
			}
		}

		public string ReplaceText
		{
			get
			{
				// Uses the same rule as FindText, and needs a replace item in the same way.
				string uniqueName = replaceItem.UniqueName;
				if (replaceItem is Member)
				{
					uniqueName = ((Member)replaceItem).ToExpression();
				}
				return uniqueName;
			}
		}

		string warningText = "";
		public string WarningText
		{
			get => warningText;
			set
			{
				warningText = value;
				RaisePropertyChanged(() => WarningText);
				RaisePropertyChanged(() => HasWarningText);
			}
		}

		public bool HasWarningText
		{
			get => !string.IsNullOrEmpty(warningText);
		}

		string txtPreview = "";
		public string TxtPreview
		{
			get => txtPreview;
			set
			{
				txtPreview = value;
				RaisePropertyChanged(() => TxtPreview);
			}
		}

		public bool HaveFindAndReplaceItems
		{
			// Depends on enumerator.Current, so its value changes as the cursor moves. That is why
			// FindNext and ReplaceAll raise it after moving the cursor.
			get => enumerator.Current != null && HasFindItem && replaceItem != null;
		}

		public FindReplaceViewModel(IEnumerable<ISearchAndReplaceAction> items, ISearchAndReplaceAction currentSelection, Action<ISearchAndReplaceAction> selectionCallback)
		{
			// All six commands use the Unsecured claim type.
			string unsecured = new ClaimTypes().Unsecured;
			FindNextCommand = new RelayCommand("Find Next", unsecured, p => FindNext());
			ReplaceCommand = new RelayCommand("Replace", unsecured, p => Replace());
			ReplaceAllCommand = new RelayCommand("Replace All", unsecured, p => ReplaceAll());
			SelectDimensionCommand = new RelayCommand("Select Field", unsecured, p => SelectDimension());
			SelectFindItemCommand = new RelayCommand("Select Find Item", unsecured, p => SelectFindItem());
			SelectReplaceItemCommand = new RelayCommand("Select Replace Item", unsecured, p => SelectReplaceItem());
			this.items = items;
			this.selectionCallback = selectionCallback;
			// The enumerator is created once here and is not recreated, so the search position
			// lasts as long as the view model does.
			enumerator = items.GetEnumerator();
			IFindAndReplaceSettings settings = IocContainer.Instance.Get<IFindAndReplaceSettings>();
			// Restores the previous picks and works out the mode from the saved find item. A saved
			// Member gives member mode with that member's dimension, and any other element is cast
			// to Dimension.
			if (settings != null)
			{
				findItem = settings.FindItem;
				replaceItem = settings.ReplaceItem;
				if (findItem != null)
				{
					selectMembers = findItem is Member;
					if (selectMembers)
					{
						dimension = ((Member)findItem).Dimension;
					}
					else
					{
						dimension = (Dimension)findItem;
					}
				}
			}
		}

		public void SetReport(OlapReport report)
		{
			this.report = report;
		}

		public void SaveSettings()
		{
			// Stores the current picks so that the next dialog's constructor can restore them. No
			// null check is made on the resolved settings here.
			IFindAndReplaceSettings settings = IocContainer.Instance.Get<IFindAndReplaceSettings>();
			settings.FindItem = findItem;
			settings.ReplaceItem = replaceItem;
		}

		/// <summary>
		/// Returns null when the dialog is cancelled, and callers then keep their current value. The
		/// validation stops the dialog from confirming with no field chosen, so the dereference
		/// after a confirmed dialog has a value.
		/// </summary>
		Dimension GetDimensionSelection()
		{
			Dimension result = null;
			DimensionTreeView view = IocContainer.Instance.Get<DimensionTreeView>();
			view.MinHeight = 500.0;
			view.MinWidth = 300.0;
			// Reads report, so SetReport must have been called before this runs.
			view.AvailableDimensions = new ObservableCollection<DimensionViewModel>(report.AvailableDimensions().Select((Dimension d) => DimensionViewModel.Create(d)));
			// Preselects the entry whose Dimension matches the current one. When none is set,
			// nothing is preselected.
			view.SelectedDimension = view.AvailableDimensions.FirstOrDefault((DimensionViewModel d) => d.Dimension == Dimension);
			view.Report = report;
			QuasaRiaViewModel.ValidateDelegate validate = () =>
			{
				var messages = new List<Core.Validation.ValidationMessage>();
				if (view.SelectedDimension == null)
				{
					messages.Add(new Core.Validation.ValidationMessage { Level = Core.Validation.ValidationLevel.Error, Message = "Please select a field." });
				}
				return messages;
			};
			if (IocContainer.Instance.Get<UIFactory>().ShowModalView(view, "Select Field", validate, null, ResizeMode.CanResize, false))
			{
				result = view.SelectedDimension.Dimension;
			}
			return result;
		}

		void SelectDimension()
		{
			// A cancelled dialog returns null, so the current Dimension is kept.
			Dimension = GetDimensionSelection() ?? Dimension;
			// In member mode, a find member from a different dimension no longer fits, so both
			// picks are cleared.
			if (SelectMembers && FindItem != null && Dimension != ((Member)FindItem).Dimension)
			{
				FindItem = null;
				ReplaceItem = null;
			}
		}

		void SelectFindItem()
		{
			if (!SelectMembers)
			{
				// In dimension mode the chosen dimension itself becomes the find item. Cancelling
				// keeps the previous one.
				FindItem = GetDimensionSelection() ?? FindItem;
				return;
			}
			// Member mode needs a dimension first. It opens a single-selection member dialog
			// preselected with the current find item, and a null item is passed as a one-element
			// array holding null.
			if (dimension != null && MemberSelectionHelper.SelectMembersWithDialog(new SelectMembersSettings(report, dimension, new Member[]
			{
				(Member)FindItem
			}, Core.Olap.Selections.SelectionMode.Single), out IEnumerable<Member> members))
			{
				// If the dialog is confirmed with nothing selected, FirstOrDefault gives null and
				// the find item is cleared.
				Member item = members.FirstOrDefault<Member>();
				FindItem = item;
			}
		}

		void SelectReplaceItem()
		{
			if (!SelectMembers)
			{
				ReplaceItem = GetDimensionSelection() ?? ReplaceItem;
				return;
			}
			// Works like SelectFindItem, but sets the replace item.
			if (dimension != null && MemberSelectionHelper.SelectMembersWithDialog(new SelectMembersSettings(report, dimension, new Member[]
			{
				(Member)ReplaceItem
			}, Core.Olap.Selections.SelectionMode.Single), out IEnumerable<Member> members))
			{
				Member item = members.FirstOrDefault<Member>();
				ReplaceItem = item;
			}
		}

		void FindNext()
		{
			// Carries on from where the cursor stands, so repeated clicks move through successive
			// matches. For example, with items A, B and C and a match only in B: the first click
			// stops at B, the second reaches the end, and the third stops at B again.
			while (enumerator.MoveNext())
			{
				if (enumerator.Current.Contains(FindText))
				{
					selectionCallback.Invoke(enumerator.Current);
					TxtPreview = enumerator.Current.SelectionText;
					WarningText = enumerator.Current.SubItemsContainTextWarning(FindText);
					RaisePropertyChanged(() => HaveFindAndReplaceItems);
					return;
				}
			}
			//None found
			WarningText = "No more instances of " + FindText + ". Click \"Find Next\" to search from the top.";
			// Resetting here is what lets the next Find Next start from the first item, as the
			// warning text says.
			enumerator.Reset();
			RaisePropertyChanged(() => HaveFindAndReplaceItems);
		}

		void Replace()
		{
			// Edits the item the cursor currently holds, then moves on to the next match.
			enumerator.Current.Replace(FindText, ReplaceText);
			FindNext();
		}

		void ReplaceAll()
		{
			int matches = 0;
			// The cursor moves onto the first item only when Current is null. Otherwise scanning
			// starts at the current item, so after a search that stopped at B of A, B and C, only
			// B and C are checked.
			if (enumerator.Current == null)
				enumerator.MoveNext();
			if (enumerator.Current != null)
			{
				do
				{
					if (enumerator.Current.Contains(FindText))
					{
						++matches;
						enumerator.Current.Replace(FindText, ReplaceText);
					}
				}
				while (enumerator.MoveNext());
			}
			// The count is the number of items changed, not the number of occurrences inside them.
			WarningText = $"Replaced {matches} instances of {FindText}";
			RaisePropertyChanged(() => HaveFindAndReplaceItems);
		}
	}
}
