using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using QuasaRia.WebReader.Components.DependencyInjection;
using Microsoft.AspNetCore.Components.Rendering;
using System.Runtime.CompilerServices;

#pragma warning disable CA1861
#pragma warning disable CA1863

namespace QuasaRia.WebReader.Components.Themes;

public partial class ThemeViewer : QuasaRiaServicesComponentBase
{
}
