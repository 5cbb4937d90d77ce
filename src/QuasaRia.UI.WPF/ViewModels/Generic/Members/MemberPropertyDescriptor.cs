/*
 * Exposes one named value of a member view model as a dynamic PropertyDescriptor property.
 * MemberPropertyValueCalculator computes the value from the member and its checked state, and only
 * the IsChecked property accepts writes.
 */
using QuasaRia.Core.Helpers.UI;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Data;
using System;
using System.ComponentModel;

namespace QuasaRia.UI.WPF.ViewModels.Generic.Members
{
	public class MemberPropertyDescriptor : PropertyDescriptor
	{
		private MemberViewModel memberViewModel;
		private string propertyName;
		private Variant propertyValue;

		public MemberPropertyDescriptor(MemberViewModel memberViewModel, string propertyName) : base(propertyName, new Attribute[0])
		{
			this.memberViewModel = memberViewModel;
			this.propertyName = propertyName;

			// Computed once here so that PropertyType is known before the first GetValue.
			RefreshPropertyValue();
		}

		private void RefreshPropertyValue()
		{
			var groupCount = this.memberViewModel.GroupCount;
			var isChecked = this.memberViewModel.IsChecked;
			var member = this.memberViewModel.Member;

			this.propertyValue = MemberPropertyValueCalculator.CalculatePropertyValue(this.propertyName, member, isChecked);
		}

		public override Type ComponentType => typeof(MemberViewModel);

		public override bool IsReadOnly => false;

		/// <summary>
		/// Type of the most recently computed value, so a later GetValue can change it.
		/// </summary>
		public override Type PropertyType => this.propertyValue.DotNetType;

		public override bool CanResetValue(object component)
		{
			return true;
		}

		public override object GetValue(object component)
		{
			// Recomputed on every read, so the value follows the current IsChecked and member; the
			// component argument is not used, and the view model given at construction is read
			// instead.
			RefreshPropertyValue();

			if (!this.propertyValue.HasValue)
			{
				return null;
			}

			return this.propertyValue.Value();
		}

		public override void ResetValue(object component)
		{
		}

		public override void SetValue(object component, object value)
		{
			// Only IsChecked is written, from any value whose text bool.TryParse accepts, such as
			// "True" or "false"; other properties and unparsable values are ignored.
			if (
				this.propertyName == nameof(MemberViewModel.IsChecked)
				&& value != null
				&& bool.TryParse(value.ToString(), out var isChecked)) {
				this.memberViewModel.IsChecked = isChecked;
			}
		}

		public override bool ShouldSerializeValue(object component)
		{
			return false;
		}
	}
}
