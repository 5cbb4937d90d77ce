/*
 * Header component that takes only the required DataGridViewModel from its parent component.
 */
using QuasaRia.WebReader.Components.Grid.ViewModels;
using QuasaRia.WebReader.Components.DependencyInjection;
using Microsoft.AspNetCore.Components;

namespace QuasaRia.WebReader.Components.Grid.TableHeader
{
    public partial class TableHeader : QuasaRiaServicesComponentBase
    {
        [Parameter, EditorRequired]
        public DataGridViewModel DataGridViewModel { get; set; } = null!;
    }
}
