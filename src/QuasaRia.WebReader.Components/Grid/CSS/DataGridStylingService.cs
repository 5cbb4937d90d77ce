
/*
 * Sends each key/value pair to the custom property service in list order, awaiting each call
 * before the next. An empty list does nothing.
 */
namespace QuasaRia.WebReader.Components.Grid.CSS;

public class DataGridStylingService
{
    private readonly QuasaRia.WebReader.Components.CSS.CustomPropertyService propertyService;

    public DataGridStylingService(QuasaRia.WebReader.Components.CSS.CustomPropertyService propertyService)
    {
        this.propertyService = propertyService;
    }

    public async Task ConfigureCustomProperties(List<KeyValuePair<string, string>> customProperties)
    {
        foreach (var property in customProperties)
        {
            await propertyService.SetPropertyAsync(property.Key, property.Value);
        }
    }
}
