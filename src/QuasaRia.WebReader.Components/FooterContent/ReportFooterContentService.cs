using QuasaRia.WebReader.Components.DependencyInjection;
using QuasaRia.WebReader.Components.Grid;
using Microsoft.AspNetCore.Components;

namespace QuasaRia.WebReader.Components.FooterContent;

/// <summary>
/// Relays text to any subscribed footer. With no subscribers, SetMessage does nothing because of
/// the null-conditional invoke.
/// </summary>
public class ReportFooterContentService
{
    public event Action<string>? OnSetMessage;
    public void SetMessage(string message)
    {
        OnSetMessage?.Invoke(message);
    }
}
