/*
 * Backs a schema-then-cube picker that builds one SchemaViewModel for each connection member,
 * paired with its data provider. Choosing a schema refills Cubes with only the cubes that
 * LicenseHelper reports as licensed and selects the first one. CubeSelected tracks whether a cube
 * is chosen.
 */
using System.Collections.ObjectModel;
using System.Linq;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Olap.Elements.Members.Connections;
using QuasaRia.UI.WPF.Helpers.Licencing;
using QuasaRia.UI.WPF.Models;

namespace QuasaRia.UI.WPF.ViewModels.NewReport;

public class SelectSchemaViewModel : QuasaRiaViewModel
{
    private SchemaViewModel selectedSchema;
    private CubeModel selectedCube;

    public ObservableCollection<SchemaViewModel> Schemas { get; } = new();

    public ObservableCollection<CubeModel> Cubes { get; } = new();

    public SchemaViewModel SelectedSchema {
        get => selectedSchema;
        set {
            if (selectedSchema != value) {
                selectedSchema = value;
                Cubes.Clear();

                // Clearing the schema also clears the cube, so CubeSelected becomes false.
                if (selectedSchema == null) {
                    SelectedCube = null;
                }
                else {
                    Cubes.AddRange(LicenseHelper.GetLicencedCubes(selectedSchema.SchemaProvider));
                    // Selects the first licensed cube, or null when the schema has none.
                    SelectedCube = Cubes.FirstOrDefault();
                }

                RaisePropertyChanged(() => SelectedSchema);
            }
        }
    }

    public CubeModel SelectedCube {
        get => selectedCube;
        set {
            if (selectedCube != value) {
                selectedCube = value;
                RaisePropertyChanged(() => SelectedCube);
                // CubeSelected is derived from selectedCube, so it is raised here for bindings to
                // update.
                RaisePropertyChanged(() => CubeSelected);
            }
        }
    }

    public bool CubeSelected => selectedCube != null;

    public SelectSchemaViewModel(IDataProviderCollection dataProviderCollection)
    {
        Contract.RequiresNotNull(dataProviderCollection, "dataProviderCollection");

        foreach (ConnectionMember connection in dataProviderCollection.ConnectionDimension.Members)
        {
            IDataProvider dataProvider = dataProviderCollection.Get(connection);

            Schemas.Add(new SchemaViewModel(connection, dataProvider));
        }

        // Going through the setter fills Cubes too, so a new instance starts with the first schema
        // and its first licensed cube selected, when there are any.
        SelectedSchema = Schemas.FirstOrDefault();
    }
}
