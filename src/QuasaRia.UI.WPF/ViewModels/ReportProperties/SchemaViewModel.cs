/*
 * Wraps one schema identifier as a list row for the report properties view. It exposes the
 * schema's name and version, whether the user has selected it, and whether it is available, which
 * defaults to true and is fixed at construction.
 */
using QuasaRia.Core.CommonInterfaces.Schema;

namespace QuasaRia.UI.WPF.ViewModels.ReportProperties
{
    public class SchemaViewModel : QuasaRiaViewModel
    {
        private bool isSelected;
        private bool availableSchema;
        public ISchemaIdentifier SchemaIdentifier { get; private set; }
        public string SchemaName => SchemaIdentifier.Name;

        public double SchemaVersion => SchemaIdentifier.Version;

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected == value)
                {
                    return;
                }

                isSelected = value;

                RaisePropertyChanged(() => isSelected);
            }
        }

        public bool IsAvailable => availableSchema;

        public SchemaViewModel(ISchemaIdentifier schemaIdentifier, bool isSelected, bool availableSchema = true)
        {
            Core.Contracts.Contract.RequiresNotNull(schemaIdentifier, "schemaIdentifier");

            SchemaIdentifier = schemaIdentifier;
            // The constructor sets the field directly, so the initial selection raises no change
            // notification.
            this.isSelected = isSelected;
            this.availableSchema = availableSchema;
        }
    }
}
