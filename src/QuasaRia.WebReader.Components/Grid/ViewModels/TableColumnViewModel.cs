/*
 * Column header caption and the header's shared CSS style.
 */
using QuasaRia.WebReader.Components.CSS;

namespace QuasaRia.WebReader.Components.Grid.ViewModels;

public class TableColumnViewModel
{
    public string Caption { get; set; }
    public WebFormatStyle ColumnHeaderWebFormatStyle { get; set; }
}
