/*
 * Shared base for nodes of the user and group checkbox tree. It holds the id, the name, the parent
 * link, and the selection, expansion, enabled and tri-state check flags. IsChecked uses null for a
 * partly checked state and hands every real change to the IsCheckedChanged hook, which subclasses
 * use to cascade state. Nodes are compared by Id for hashing and sorted with groups before users.
 */
using QuasaRia.Core.Repository.UserGroups;
using System;
using System.Collections.Generic;

namespace QuasaRia.UI.WPF.ViewModels.Generic.UserGroups
{
    public abstract class UserGroupViewModel : QuasaRiaViewModel, IEqualityComparer<UserGroupViewModel>, IComparable<UserGroupViewModel>
    {
        private bool isSelected;
        /// <summary>
        /// Nodes start unchecked rather than indeterminate.
        /// </summary>
        private bool? isChecked = false;
        private bool isExpanded;
        private bool isEnabled;

        public GroupViewModel ParentGroup { get; set; }

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                   
                    RaisePropertyChanged(nameof(IsSelected));
                }
            }
        }

        public bool? IsChecked
        {
            get => isChecked;

            set
            {
                // Only a real change reaches the hook, which ends the cascades between parents and
                // members when the same value is set again.
                if (isChecked != value)
                {
                    isChecked = value;

                    // Listeners are notified before the subclass cascade runs.
                    RaisePropertyChanged(nameof(IsChecked));

                    IsCheckedChanged();
                }
            }
        }

        protected abstract void IsCheckedChanged();

        public bool IsEnabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled != value)
                {
                    isEnabled = value;
                    
                    RaisePropertyChanged(nameof(IsEnabled));
                }
            }
        }

        public bool IsExpanded
        {
            get => isExpanded;
            set
            {
                if (isExpanded != value)
                {
                    isExpanded = value;
                   
                    RaisePropertyChanged(nameof(IsExpanded));
                }
            }
        }

        public Guid Id { get; set; }
       
        public string Name { get; set; }

        public UserGroupViewModel(UserGroup userGroup)
        {
            Id = userGroup.Id;
            Name = userGroup.Name;
            // Nodes start enabled; a checked ancestor group disables them.
            IsEnabled = true;
        }

        /// <summary>
        /// Equality uses only Id, so two copies of one user count as equal; two nulls are also
        /// equal.
        /// </summary>
        public bool Equals(UserGroupViewModel x, UserGroupViewModel y) => x?.Id == y?.Id;

        public int GetHashCode(UserGroupViewModel obj) => obj.Id.GetHashCode();

        /// <summary>
        /// Uses the same ordering as the hierarchy builder: groups first, then by name ignoring
        /// case.
        /// </summary>
        public int CompareTo(UserGroupViewModel other)
        {
            if (this is GroupViewModel && other is UserViewModel)
            {
                return -1;
            }

            if (this is UserViewModel && other is GroupViewModel)
            {
                return 1;
            }

            return string.Compare(Name, other.Name, System.StringComparison.CurrentCultureIgnoreCase);
        }

        protected GroupViewModel FindRootGroup()
        {
            UserGroupViewModel result = this;
            
            // Walks up the parent links to the top node; the cast expects that node to be a group.
            while (result.ParentGroup != null)
            {
                result = result.ParentGroup;
            }

            return (GroupViewModel)result;
        }
    }
}
