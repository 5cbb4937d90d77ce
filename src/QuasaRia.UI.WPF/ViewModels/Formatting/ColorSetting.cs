/*
 * Inherit is implicitly 0 and Solid is explicitly 1, so default(ColorSetting) is Inherit.
 */
namespace QuasaRia.UI.WPF.ViewModels.Formatting
{
    public enum ColorSetting
    {
        Inherit,
        Solid= 1
    }
}
