/*
 * Holds the shared state of a dockable side panel, made up of a title and a set of
 * change-notifying flags. Every setter compares the new value with the stored one and raises
 * PropertyChanged only on a real change, so writing back the same value sends no notification.
 * Each instance gets a fresh GUID as its content id. The two docking commands are built so they
 * can never execute.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Extensions.Logging;

using QuasaRia.Core.Contracts;

using System.Linq.Expressions;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.Core.Helpers;

namespace QuasaRia.UI.WPF.ViewModels.SidePanels
{
    public class SidePanelViewModel : QuasaRiaViewModel, IDockableViewModel
    {
        #region Data members

        private string title;
        private bool isActive;
        private bool isSelected;
        private bool canFloat;
        /// <summary>
        /// Panels start visible, closable and hideable, while floating stays off until something
        /// sets CanFloat.
        /// </summary>
        private bool visible = true;
        private bool canClose = true;
        private bool canHide = true;

        #endregion Data members

        #region Public Properties

        /// <summary>
        /// A new value is generated each time a panel is constructed and never reassigned, so
        /// identifiers do not carry over between instances.
        /// </summary>
        public string ContentId { get; } = Guid.NewGuid().ToString();

        public bool Visible
        {
            get => visible;
            set
            {
                if (visible != value)
                {
                    visible = value;
                    RaisePropertyChanged(() => Visible);
                }
            }
        }

        public string Title
        {
            get => title;
            set
            {
                if (title != value)
                {
                    title = value;
                    RaisePropertyChanged(() => Title);
                }
            }
        }

        public bool IsActive
        {
            get => isActive;
            set
            {
                if (isActive != value)
                {
                    isActive = value;
                    RaisePropertyChanged(() => IsActive);
                }
            }
        }

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    RaisePropertyChanged(() => IsSelected);
                }
            }
        }

        public bool CanClose
        {
            get => canClose;
            set
            {
                if (canClose != value)
                {
                    canClose = value;
                    RaisePropertyChanged(() => CanClose);
                }
            }
        }

        public bool CanHide
        {
            get => canHide;
            set
            {
                if (canHide != value)
                {
                    canHide = value;
                    RaisePropertyChanged(() => CanHide);
                }
            }
        }

        public bool CanFloat
        {
            get => canFloat;
            set
            {
                if (canFloat != value)
                {
                    canFloat = value;
                    RaisePropertyChanged(() => CanFloat);
                }
            }
        }

        /// <summary>
        /// Only derived classes can set this, and it stays null unless one assigns an icon.
        /// </summary>
        public ImageSource IconSource { get; protected set; }

        /// <summary>
        /// Both commands pair an empty action with a can-execute predicate that returns false, so
        /// controls bound to them stay disabled.
        /// </summary>
        public RelayCommand DockAsDocumentCommand { get; } = new RelayCommand("Dock as Document", new ClaimTypes().Unsecured, p => { }, p => false);
        public RelayCommand AutoHideCommand { get; } = new RelayCommand("Auto Hide", new ClaimTypes().Unsecured, p => { }, p => false);

        #endregion Public Properties
    }
}
