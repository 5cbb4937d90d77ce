/*
 * Report filter dock positions, either at the side or along the top.
 */
namespace QuasaRia.WebReader.Components.ReportFilters;

public enum ReportFiltersDockLocation
{
    Side, 
    Top
}
