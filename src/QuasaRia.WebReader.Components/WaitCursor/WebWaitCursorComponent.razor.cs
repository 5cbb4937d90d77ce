using QuasaRia.Core.Contracts;
using QuasaRia.WebReader.Components.DependencyInjection;

namespace QuasaRia.WebReader.Components.WaitCursor;

public partial class WebWaitCursorComponent : QuasaRiaServicesComponentBase
{
    
}
