/*
 * Shows, for one dimension and one connection, the source fields that the dimension queries, along
 * with a command that copies the dimension's unique name to the clipboard. The constructor wraps
 * each incoming Field in a FieldViewModel. It then builds a count message from how many were
 * wrapped and wires the copy command. No code here adds fields after construction, so the list and
 * the message stay as the constructor built them. Clipboard failures are caught and reported
 * through a message box from the IoC container.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Schema.DataDictionary;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.UI.WPF.Helpers.Clipboard;
using QuasaRia.UI.WPF.Helpers.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace QuasaRia.UI.WPF.ViewModels.DataDictionary
{
    public class ConnectionDataDictionaryViewModel : QuasaRiaViewModel
    {
        public ConnectionDataDictionaryViewModel(Dimension dimension, string connectionName, IEnumerable<Field> fields)
        {
            Contract.RequiresNotNull(dimension, nameof(dimension));
            Contract.RequiresNotNullOrEmpty(connectionName, nameof(connectionName));
            Contract.RequiresNotNull(fields, nameof(fields));

            this.Dimension = dimension;
            this.ConnectionName = connectionName;

            foreach (Field f in fields)
            {
                Fields.Add(new FieldViewModel(f));
            }

            // Starts from the singular wording. With 3 fields, the check below replaces it with
            // "This dimension queries 3 fields:".
            FieldCountMessage = "This dimension queries 1 field:";

            if (Fields.Count > 1)
            {
                FieldCountMessage = string.Format("This dimension queries {0} fields:", Fields.Count);
            }

            // Uses the unsecured claim set and passes null for the second delegate. The action
            // copies Dimension.UniqueName.
            CopyUniqueNameCommand = new RelayCommand("Copy",
                new ClaimTypes().Unsecured,
                p => { CopyUniqueNameToClipboard(); }, null);
        }

        /// <summary>
        /// Filled once in the constructor. HasFields reads it on each get, but nothing here raises
        /// a change notification for HasFields.
        /// </summary>
        public ObservableCollection<FieldViewModel> Fields { get; } = new ObservableCollection<FieldViewModel>();

        public bool HasFields
        {
            get
            {
                return Fields.Any();
            }
        }

        public string FieldCountMessage
        {
            get;
            private set;
        }

        public string ConnectionName
        {
            get;
            private set;
        }

        public Dimension Dimension
        {
            get;
            private set;
        }

        public RelayCommand CopyUniqueNameCommand
        {
            get;
            private set;
        }
        
        /// <summary>
        /// An exception from the clipboard helper is swallowed and turned into an error message box
        /// from the UIFactory in the IoC container. A clipboard failure therefore does not escape
        /// the command.
        /// </summary>
        private void CopyUniqueNameToClipboard()
        {
            try
            {
                ClipboardHelper.CopyToClipboard(this.Dimension.UniqueName);
            }
            catch
            {
                IocContainer.Instance.Get<UIFactory>().ShowMessageBox("Could not copy the dimension unique name to the clipboard: there was a problem accessing the Windows clipboard.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
