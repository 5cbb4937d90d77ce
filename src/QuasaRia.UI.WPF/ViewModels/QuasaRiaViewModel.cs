/*
 * Base view model that adds three things to NotificationObject: drag-and-drop hooks that do
 * nothing unless overridden, delegate types for validation callbacks, and a per-instance command
 * binding collection that is kept out of JSON serialization.
 */
using System.Collections.Generic;
using System.Windows.Input;
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.Core.Validation;
using QuasaRia.Core.IoC;
using GongSolutions.Wpf.DragDrop;

namespace QuasaRia.UI.WPF.ViewModels
{
	public class QuasaRiaViewModel : NotificationObject
	{
		public delegate IEnumerable<ValidationMessage> ValidateDelegate();

		public delegate void ValidationSelectionDelegate(ValidationMessage vm);

		public virtual void DropHint(IDropHintInfo dropHintInfo)
		{
		}

		public virtual void DragEnter(IDropInfo dropInfo)
		{
		}

		public virtual void DragLeave(IDropInfo dropInfo)
		{
		}

		[Newtonsoft.Json.JsonIgnore]
		public CommandBindingCollection CommandBindings { get; } = new CommandBindingCollection();
	}
}
