/*
 * Builds and saves the list of format view models for the levels of a parent-child hierarchy.
 * SetHierarchy must run before Save: it stores the hierarchy and fills Formats with clones of its
 * depth formats, one per level, then an optional leaf format and a default label format. Edits
 * touch only the clones until Save, which saves each view model and writes the formats back to the
 * hierarchy, sorting them by view model type. Removing the leaf format needs a confirmed delete
 * and reaches the hierarchy on the next Save.
 */
using System.Collections.ObjectModel;
using System.Linq;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Olap.Reports.Formatting.Cells;
using QuasaRia.Core.Olap.Reports.Formatting.Rows.Hierarchies;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.IoC;
using System.Windows;

namespace QuasaRia.UI.WPF.ViewModels.Formatting.Rows.Hierarchies
{
    public class HierarchyLevelFormattingViewModel : QuasaRiaViewModel
    {
        ParentChildHierarchy hierarchy;
        FormatViewModel selectedFormat;

        /// <summary>
        /// True once a format is picked; the SelectedFormat setter raises the change for both
        /// properties.
        /// </summary>
        public bool HasSelectedFormat => selectedFormat != null;

        public FormatViewModel SelectedFormat
        {
            get => selectedFormat;
            set
            {
                if(selectedFormat != value)
                {
                    selectedFormat = value;
                    RaisePropertyChanged(() => SelectedFormat);
                    RaisePropertyChanged(() => HasSelectedFormat);
                }
            }
        }

        public ObservableCollection<FormatViewModel> Formats { get; } = new ObservableCollection<FormatViewModel>();

        private bool hasLeafFormat;
        public bool HasLeafFormat
        {
            get => hasLeafFormat;
            set
            {
                if (hasLeafFormat != value)
                {
                    hasLeafFormat = value;
                    RaisePropertyChanged(() => HasLeafFormat);
                }
            }
        }

        public RelayCommand DeleteLeafFormatCommand { get; private set; }

        public HierarchyLevelFormattingViewModel()
        {
            var claimsTypes = new ClaimTypes();
            // The delete command can run only while HasLeafFormat is true.
            DeleteLeafFormatCommand = new RelayCommand("Delete Leaf Format", claimsTypes.Unsecured, p => DeleteLeafFormat(), p => HasLeafFormat);
        }

        public void SetHierarchy(ParentChildHierarchy hierarchy, OlapReport report)
        {
            Contract.RequiresNotNull(hierarchy, nameof(hierarchy));
            this.hierarchy = hierarchy;
            int hierarchyDepth = hierarchy.CalculateHierarchyDepth();

            // Clones each depth format keyed by its Depth; two formats with the same depth make
            // ToDictionary throw. Example: a depth of 3 with saved formats for depths 0 and 5 gets
            // new empty formats for 1 and 2, and the one for 5 is removed below.
            var levelFormats = hierarchy.DepthFormats.Select(f => (LevelFormat)f.Clone()).ToDictionary(f => f.Depth);
            for (int i = 0; i < hierarchyDepth; i++)
            {
                if (!levelFormats.ContainsKey(i))
                {
                    var format = new LevelFormat()
                    {
                        Depth = i
                    };
                    levelFormats[i] = format;
                }
            }

            // ToList copies the matches first because the dictionary cannot be changed while it is
            // being enumerated.
            foreach (var invalidLevel in levelFormats.Where(d => d.Value.Depth > hierarchyDepth).ToList())
            {
                levelFormats.Remove(invalidLevel.Key);
            }

            Formats.Clear();
            foreach (LevelFormat format in levelFormats.Values)
            {
                Formats.Add(FormatViewModel.Create(format, report));
            }

            // The leaf format is cloned and added only when the hierarchy has one.
            LeafLevelFormat leafFormat = (LeafLevelFormat)hierarchy.LeafFormat?.Clone();
            if (leafFormat != null)
            {
                Formats.Add(FormatViewModel.Create(leafFormat, report));
                HasLeafFormat = true;
            }

            // A default label format is always added, last, which the First call in Save relies
            // on.
            DefaultLabelFormat labelFormat = (DefaultLabelFormat)hierarchy.DefaultLabelFormat?.Clone();
            if(labelFormat == null)
            {
                labelFormat = new DefaultLabelFormat();
            }
            Formats.Add(FormatViewModel.Create(labelFormat, report));

        }

        /// <summary>
        /// Each view model first saves into its own cloned format. The formats are then sorted back
        /// by view model type: the leaf and default label view models are picked out, and every
        /// other entry is cast to LevelFormat. With no leaf entry, LeafFormat is set to null.
        /// </summary>
        public void Save()
        {
            foreach (var format in Formats)
            {
                format.Save();
            }

            var leafViewModel = Formats.OfType<LeafLevelFormatViewModel>().FirstOrDefault();
            var defaultLabelViewModel = Formats.OfType<DefaultLabelFormatViewModel>().First();
            var levelFormats = Formats.Except(new SingleFormatStyleRowFormatViewModel[] { leafViewModel, defaultLabelViewModel });
            hierarchy.DepthFormats = levelFormats.Select(f => (LevelFormat)f.Format).AsEnumerable();
            hierarchy.LeafFormat = (LeafLevelFormat)leafViewModel?.Format;

            hierarchy.DefaultLabelFormat = (DefaultLabelFormat)defaultLabelViewModel.Format;
        }

        /// <summary>
        /// Removes the leaf entry only after the user answers Yes in the warning box from the
        /// UIFactory in the IoC container; the hierarchy itself changes only on Save.
        /// </summary>
        private void DeleteLeafFormat()
        {
            LeafLevelFormatViewModel leafViewModel = Formats.OfType<LeafLevelFormatViewModel>().FirstOrDefault();
            if (leafViewModel != null)
            {
                if (IocContainer.Instance.Get<UIFactory>().ShowMessageBox(
                        "Are you sure you want to remove the leaf level format? This cannot be undone.",
                        "Remove Leaf Format",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Warning
                    ) == MessageBoxResult.Yes)
                {
                    Formats.Remove(leafViewModel);
                    HasLeafFormat = false;
                }
            }
        }
    }
}
