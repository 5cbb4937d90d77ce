/*
 * Static wrappers around the WPF clipboard for text, for collections of objects stored as JSON
 * under a caller-chosen format name, and for the application's Cut, Copy and Paste commands.
 * Writes and clears show a wait cursor. They also turn the COMException that WPF raises when the
 * clipboard cannot be opened into a logged ClipboardUnavailableException. Object copy and paste
 * build their JSON settings from one factory, so both sides serialize the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Helpers.Clipboard;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap.Library;
using QuasaRia.Core.Serialization;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.ViewModels;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace QuasaRia.UI.WPF.Helpers.Clipboard
{
    public class ClipboardHelper
    {
        public static void CopyToClipboard(string text)
        {
            using (new QuasaRiaWaitCursor())
            {
                try
                {
                    // Null is stored as an empty string, because the WPF clipboard rejects null
                    // text.
                    System.Windows.Clipboard.SetText(text ?? string.Empty);
                }
                catch (COMException e)
                {
                    // The COM error is logged before rethrowing, so callers only need to handle
                    // ClipboardUnavailableException.
                    IocContainer.Instance.Get<ILogger<ClipboardHelper>>().LogWarning(e, "Could not copy text, the clipboard is unavailable.");
                    throw new ClipboardUnavailableException(e);
                }
            }
        }

        public static void CopyToClipboard<T>(IEnumerable<T> objectsToCopy, string clipboardIdentifier)
        {
            using (new QuasaRiaWaitCursor())
            {
                try
                {
                    // The whole sequence becomes one JSON string stored under clipboardIdentifier,
                    // the same format name GetFromClipboard and CanPaste must be given to find it
                    // again.
                    string serializedObjects = JsonConvert.SerializeObject(objectsToCopy, CreateSerializationSettings());
                    System.Windows.Clipboard.SetData(clipboardIdentifier, serializedObjects);
                }
                catch (COMException e)
                {
                    IocContainer.Instance.Get<ILogger<ClipboardHelper>>().LogWarning(e, "Could not copy objects, the clipboard is unavailable.");
                    throw new ClipboardUnavailableException(e);
                }
            }
        }

        public static void ClearClipboard()
        {
            using (new QuasaRiaWaitCursor())
            {
                try
                {
                    System.Windows.Clipboard.Clear();
                }
                catch (COMException e)
                {
                    IocContainer.Instance.Get<ILogger<ClipboardHelper>>().LogWarning(e, "Could not clear the clipboard, it is unavailable.");
                    throw new ClipboardUnavailableException(e);
                }
            }
        }

        public static IEnumerable<T> GetFromClipboard<T>(string clipboardIdentifier)
        {
            // Reads the string that CopyToClipboard<T> stored under the same identifier, and
            // deserializes it with the same settings so the objects round-trip.
            string serializedObjects = (string)System.Windows.Clipboard.GetData(clipboardIdentifier);
            var objects = JsonConvert.DeserializeObject<IEnumerable<T>>(serializedObjects, CreateSerializationSettings());
            // Library objects get new ids, so a pasted copy is not confused with the object it was
            // copied from. Json.NET builds a list for IEnumerable<T>, so these changes remain on
            // the objects returned below.
            IEnumerable<ILibraryObject> libraryObjects = objects.OfType<ILibraryObject>();
            foreach (ILibraryObject libraryObject in libraryObjects)
            {
                libraryObject.RegenerateLibraryObjectId();
            }

            return objects;
        }

        public static void FilterOutHtmlFromClipboard()
        {
            System.Windows.IDataObject clipboardData = System.Windows.Clipboard.GetDataObject();
            // A new data object receives every format except HTML, with autoConvert on, and then
            // replaces the whole clipboard content.
            var tmpDataObject = new DataObject();

            foreach (string format in clipboardData.GetFormats())
            {
                if (format != DataFormats.Html)
                {
                    tmpDataObject.SetData(format, clipboardData.GetData(format), true);
                }
            }

            System.Windows.Clipboard.SetDataObject(tmpDataObject);
        }

        public static void RegisterCommandBindings(QuasaRiaViewModel sourceViewModel, RelayCommand cutCommand, RelayCommand copyCommand, RelayCommand pasteCommand)
        {
            // Each binding routes a built-in WPF command to the matching relay command, passing
            // the command parameter to both Execute and CanExecute so menu items and shortcuts
            // follow the view model's enablement.
            var cut = new System.Windows.Input.CommandBinding(System.Windows.Input.ApplicationCommands.Cut, (o, p) => cutCommand.Execute(p), (o, e) => e.CanExecute = cutCommand.CanExecute(e.Parameter));
            var copy = new System.Windows.Input.CommandBinding(System.Windows.Input.ApplicationCommands.Copy, (o, p) => copyCommand.Execute(p), (o, e) => e.CanExecute = copyCommand.CanExecute(e.Parameter));
            var paste = new System.Windows.Input.CommandBinding(System.Windows.Input.ApplicationCommands.Paste, (o, p) => pasteCommand.Execute(p), (o, e) => e.CanExecute = pasteCommand.CanExecute(e.Parameter));

            IEnumerable<System.Windows.Input.CommandBinding> bindings = new[] { cut, copy, paste };
            
            bindings.ForEach(b =>
            {
                sourceViewModel.CommandBindings.Add(b);
            });
        }

        public static bool CanPaste(string clipboardIdentifier)
        {
            // Only checks that data in this format is present, not that it deserializes.
            return System.Windows.Clipboard.ContainsData(clipboardIdentifier);
        }

        private static JsonSerializerSettings CreateSerializationSettings()
        {
            JsonSerializerSettings settings = Serializer<object>.CreateDefaultSettings();
            // Ignoring reference loops lets graphs with back references serialize instead of
            // throwing; the looping references are left out of the JSON.
            settings.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
            return settings;
        }
    }
}
