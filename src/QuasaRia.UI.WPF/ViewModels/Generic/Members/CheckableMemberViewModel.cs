/*
 * Wraps an OLAP member as a checkable list item. Setting IsChecked to a new value updates the base
 * field and raises IsCheckedChanged, and GroupName groups together all members of one dimension.
 */
using System;
using QuasaRia.Core.Olap.Elements.Members;

namespace QuasaRia.UI.WPF.ViewModels.Generic.Members
{
    public class CheckableMemberViewModel : MemberViewModel
    {
        public event EventHandler<EventArgs> IsCheckedChanged;

        public override bool IsChecked
        {
            get => base.IsChecked;
            set
            {
                if (value != isChecked)
                {
                    isChecked = value;
                    IsCheckedChanged?.Invoke(this, new EventArgs());
                }
            }
        }

        public string GroupName => Member.Dimension.UniqueName;

        public CheckableMemberViewModel(Member member) : base(member)
        {
        }
    }
}
