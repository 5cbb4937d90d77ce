/*
 * Represents a user leaf in the checkbox tree, with a display name built from the first name and
 * surname. Each check change updates the parent's tri-state and is then copied through the root
 * group to every other appearance of the same user.
 */
using System.Diagnostics;
using System.Linq;
using QuasaRia.Core.Repository.UserGroups;

namespace QuasaRia.UI.WPF.ViewModels.Generic.UserGroups
{
    [DebuggerDisplay("User: {Name}, IsChecked: {IsChecked}")]
    public class UserViewModel : UserGroupViewModel
    {
        public string FirstName { get; set; }
       
        public string Surname { get; set; }
       
        public string Email { get; set; }

        public string FullName
        {
            get
            {
                // The result is trimmed, so a first name alone gives just that name; with neither
                // part set, Name is used.
                if (!string.IsNullOrEmpty(FirstName) || !string.IsNullOrEmpty(Surname))
                {
                    return (FirstName + " " + Surname).Trim();
                }

                return Name;
            }
        }

        public UserViewModel(User user) : base(user)
        {
            FirstName = user.FirstName;
            Surname = user.Surname;
            Email = user.Email;
        }

        protected override void IsCheckedChanged()
        {
            if (IsChecked.GetValueOrDefault())
            {
                if (ParentGroup.IsChecked == false)
                {
                    ParentGroup.IsChecked = null;
                }
            }
            else if (IsChecked == false)
            {
                // An indeterminate parent returns to unchecked only once all its members are
                // unchecked; a fully checked parent is left as it is.
                if (ParentGroup.IsChecked == null && ParentGroup.Members.All(ug => ug.IsChecked == false))
                {
                    ParentGroup.IsChecked = false;
                }
            }

            var rootGroup = FindRootGroup();

            rootGroup.SynchronizeSameUser(this);
        }
    }
}
