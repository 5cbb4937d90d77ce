/*
 * Code-behind for a loading display whose image defaults to the application's splash image URL;
 * when FullScreen is set, GetDivClasses returns Bootstrap classes that center the content in a
 * full-height column.
 */
using QuasaRia.Core.CommonInterfaces.Application;
using Microsoft.AspNetCore.Components;

namespace QuasaRia.WebReader.Components.Loading;

public partial class LoadingComponent
{
    // Font Awesome Circle Notch Spinner
	
    [Parameter]
    public string ImgSrc { get; set; } = ApplicationInfo.Instance.SplashImageURL;
    
    [Parameter]
    public bool FullScreen { get; set; }
    
    [Parameter]
    public string? Text { get; set; }


    private const string fullScreenClasses = "d-flex flex-column min-vh-100 justify-content-center align-items-center";
    private string GetDivClasses()
    {
        // Without FullScreen the container gets no extra classes.
        if (!FullScreen) return string.Empty;
        return fullScreenClasses;
    }
}
