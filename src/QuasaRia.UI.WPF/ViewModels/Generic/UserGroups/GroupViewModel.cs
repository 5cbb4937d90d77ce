/*
 * Models a group node in a tri-state checkbox tree of users and groups. Checking or unchecking a
 * group pushes the state down to all its members and adjusts its parent. Users call
 * SynchronizeSameUser on the root so that every copy of a user shown under several groups gets the
 * same state. CheckedUserGroups collects the smallest chosen set, and Find locates a node by id.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Repository.UserGroups;

namespace QuasaRia.UI.WPF.ViewModels.Generic.UserGroups
{
    [DebuggerDisplay("Group: {Name}, IsChecked: {IsChecked}, Members: {Members.Count}")]
    public class GroupViewModel : UserGroupViewModel
    {
        /// <summary>
        /// Guards against re-entry: setting a copy's IsChecked runs that copy's own change handler,
        /// which calls back into the root.
        /// </summary>
        private bool synchronizing;

        public ObservableCollection<UserGroupViewModel> Members { get; set; } = new ObservableCollection<UserGroupViewModel>();

        public GroupViewModel(Group group) : base(group)
        {
        }

        public IEnumerable<UserGroupViewModel> CheckedUserGroups()
        {
            // The group itself serves as the set's comparer, so entries are matched by Id and a
            // user picked under two groups appears only once.
            var result = new HashSet<UserGroupViewModel>(this);

            RecursivelyAddChosenUserGroups(result);

            return result;
        }

        public UserGroupViewModel Find(System.Guid id)
        {
            UserGroupViewModel result;

            if (Id == id)
            {
                result = this;
            }
            else
            {
                // Direct members are checked before the search descends depth-first into
                // subgroups; the result is null when no node has the id.
                result = Members.FirstOrDefault(m => m.Id == id);

                var membersEnumerator = Members.OfType<GroupViewModel>().GetEnumerator();

                while (result == null && membersEnumerator.MoveNext())
                {
                    result = membersEnumerator.Current.Find(id);
                }
            }

            return result;
        }

        public void SynchronizeSameUser(UserViewModel user)
        {
            if (!synchronizing)
            {
                try
                {
                    synchronizing = true;

                    RecursivelySynchronizeSameUser(this, user);
                }
                finally
                {
                    // The flag is reset in finally, so an exception during propagation does not
                    // leave synchronisation switched off.
                    synchronizing = false;
                }
            }
        }

        private void RecursivelyAddChosenUserGroups(HashSet<UserGroupViewModel> result)
        {
            // A fully checked group stands for all its members, so only the group is added; for
            // example, a checked group with two users yields just the group.
            if (IsChecked.GetValueOrDefault())
            {
                result.Add(this);
            }
            else
            {
                // Only checked users that are still enabled are added, and then each subgroup is
                // searched the same way.
                result.UnionWith(Members.OfType<UserViewModel>().Where(u => u.IsChecked.GetValueOrDefault() && u.IsEnabled));
                Members.OfType<GroupViewModel>().ForEach(g => g.RecursivelyAddChosenUserGroups(result));
            }
        }

        protected override void IsCheckedChanged()
        {
            if (IsChecked.GetValueOrDefault())
            {
                foreach (var member in Members)
                {
                    // Disabling comes before checking because a user's check handler copies both
                    // IsChecked and IsEnabled to that user's other copies, so the copies receive
                    // the disabled state too.
                    member.IsEnabled = false;
                    member.IsChecked = true;
                }

                if (ParentGroup?.IsChecked == false)
                {
                    // A parent that was unchecked becomes indeterminate (null).
                    ParentGroup.IsChecked = null;
                }
            }
            else if (IsChecked == false)
            {
                foreach (var member in Members)
                {
                    member.IsEnabled = true;
                    member.IsChecked = false;
                }

                // The parent returns to unchecked only when every one of its members is unchecked.
                if (ParentGroup != null && ParentGroup.Members.All(ug => ug.IsChecked == false))
                {
                    ParentGroup.IsChecked = false;
                }
            }
            else if (!IsChecked.HasValue && ParentGroup?.IsChecked == false)
            {
                ParentGroup.IsChecked = null;
            }
        }

        private static void RecursivelySynchronizeSameUser(GroupViewModel group, UserViewModel user)
        {
            foreach (var member in group.Members)
            {
                if (member is GroupViewModel groupModel)
                {
                    RecursivelySynchronizeSameUser(groupModel, user);
                }
                else
                {
                    // Copies are matched by Id, and the source instance itself is skipped.
                    if (member != user && (member.Id == user.Id))
                    {
                        member.IsChecked = user.IsChecked;
                        member.IsEnabled = user.IsEnabled;
                    }
                }
            }
        }
    }
}
