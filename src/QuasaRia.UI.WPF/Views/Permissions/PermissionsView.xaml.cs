/*
 * Code-behind for the permissions list: it can drop the inherited-permissions column from the grid
 * view, and it lists every core permission type mapped to the view's own permission type.
 */
using System.Windows.Controls;
using System.Collections.Generic;
using System.Linq;
using System;

using QuasaRia.UI.WPF.ViewModels.Permissions;
using static QuasaRia.Core.ClassMappings.Mappings;

namespace QuasaRia.UI.WPF.Views.Permissions
{
    /// <summary>
    /// Interaction logic for PermissionsView.xaml
    /// </summary>
    public partial class PermissionsView : UserControl
    {
        public PermissionsView()
        {
            InitializeComponent();
        }

        public void HideInheritedPermissionsColumn()
        {
            // Remove returns false when the column is already gone, so a second call only sets the
            // name column width again.
            gridView.Columns.Remove(InheritedPermissionsColumn);
            NameColumn.Width = 230;
        }

        public static IEnumerable<PermissionViewPermissionType> PermissionTypesToShow()
        {
            // GetValues yields values in ascending numeric order, and the query is lazy, so each
            // enumeration maps them afresh.
            return Enum.GetValues(typeof(Core.Security.Permissions.PermissionType)).
                Cast<Core.Security.Permissions.PermissionType>().
                Select((val) =>
                {
                    return val.Map<PermissionViewPermissionType>();
                });
        }
    }
}
