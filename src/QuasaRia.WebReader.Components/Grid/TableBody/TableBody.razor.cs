/*
 * Body component that takes only the required DataGridViewModel from its parent component.
 */
using QuasaRia.WebReader.Components.DependencyInjection;
using QuasaRia.WebReader.Components.Grid.ViewModels;
using Microsoft.AspNetCore.Components;

namespace QuasaRia.WebReader.Components.Grid.TableBody
{
    public partial class TableBody : QuasaRiaServicesComponentBase
    {
        [Parameter, EditorRequired]
        public DataGridViewModel DataGridViewModel { get; set; } = null!;
    }
}
