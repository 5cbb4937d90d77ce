using QuasaRia.Core.CommonInterfaces;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.Core.Validation;
using QuasaRia.UI.WPF.Helpers.Clipboard;
using QuasaRia.UI.WPF.Helpers.Commands;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace QuasaRia.UI.WPF.ViewModels.Validation
{
	public class ValidationMessagesViewModel :QuasaRiaViewModel
	{
		private const String DefaultNameColumnHeader = "Object Name";

		/// <summary>
		/// Optional; null means selections are not forwarded.
		/// </summary>
		public ValidationSelectionDelegate ValidationSelection { get; set; }

		public ObservableCollection<ValidationMessage> ValidationMessages { get; private set; }

		public string NameColumnHeader { get; set; } = DefaultNameColumnHeader;

		private bool displayNameColumn;
		public bool DisplayNameColumn
		{
			get { return displayNameColumn; }
		}

		public bool HasValidationSelectionDelegate
		{
            get { return ValidationSelection != null; }
		}

		/// <summary>
		/// Gets the command that controls copying all validation messages to the clipboard.
		/// </summary>
		public RelayCommand CopyAllCommand { get; private set; }

		public bool CanCopyToClipboard
		{
			get
			{
				// Evaluated on each CanExecute, so it follows later changes to ValidationMessages.
				return ValidationMessages.IsNotNullOrEmpty();
			}
		}

		public ValidationMessagesViewModel(IEnumerable<ValidationMessage> validationMessages)
		{
			// A null argument fails here before anything else is built.
			Contract.RequiresNotNull(validationMessages, nameof(validationMessages));

			ValidationMessages = new ObservableCollection<ValidationMessage>(validationMessages);

			//Show the name column if any message has an element to display
			IEnumerable<INameable> valueTuples = validationMessages.Where(m => m.ValidatedObject != null).Select(m => m.ValidatedObject);
			// Grouping by runtime type tells whether every validated object has one type.
			IEnumerable<IGrouping<Type, INameable>> typeGroups = valueTuples.GroupBy(vt => vt.GetType());

			//If only one type was validated then we can use this type to set the column name to something more meaningful
			if (typeGroups.Count() == 1)
			{
				// When there is one type, its description replaces "Object Name"; with none or
				// several types the default header stays.
				NameColumnHeader = typeGroups.First().Key.GetClassDescription();
			}

			// Fixed at construction with no change notification; messages added later do not
			// change it.
			displayNameColumn = valueTuples.Any();


			// Copy runs only while there are messages.
			CopyAllCommand = new RelayCommand("Copy", new ClaimTypes().Unsecured, p => CopyToClipboard(), p => CanCopyToClipboard);
		}

		/// <summary>
		/// Requests that the parent view selects the requested <see cref="ValidationMessage"/>.
		/// </summary>
		public void NotifySelectionExternally(ValidationMessage selectedMessage)
		{
			// A null message or a missing delegate makes this a silent no-op.
			if ((selectedMessage != null) && (ValidationSelection != null))
			{
				ValidationSelection(selectedMessage);
			}
		}

		private void CopyToClipboard()
		{
			try
			{
				// Each line is "Level: Message" followed by a newline, so the text ends with a
				// newline.
				ClipboardHelper.CopyToClipboard(String.Join(String.Empty, ValidationMessages.Select(m => String.Format("{0}: {1}{2}", m.Level, m.Message, Environment.NewLine))));
			}
			catch
			{
				// Any exception from the copy ends in this message box; nothing is logged.
				IocContainer.Instance.Get<UIFactory>().ShowMessageBox("Could not copy the validation messages to the clipboard: there was a problem accessing the Windows clipboard.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}
	}
}
