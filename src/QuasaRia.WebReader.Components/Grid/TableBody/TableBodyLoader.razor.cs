using QuasaRia.WebReader.Components.DependencyInjection;
using Microsoft.AspNetCore.Components;

namespace QuasaRia.WebReader.Components.Grid.TableBody
{
    /// <summary>
    /// Used to estimate the row count for the skeleton loader 'loading rows'
    /// </summary>
    public partial class TableBodyLoader : QuasaRiaServicesComponentBase
    {
        [Parameter, EditorRequired]
        public int RowCount { get; set; }

        [Parameter, EditorRequired]
        public int ColumnCount { get; set; }


        /// <summary>
        /// Fades linearly from 0.8 at row 0; with RowCount 8, row 4 gives (1 - 0.5) * 0.8 = 0.4.
        /// RowCount 0 renders no rows, so no division by zero occurs.
        /// </summary>
        public decimal CalcOpacity(int row)
        {
            var opacityIncrement = 1 - ((decimal)row / (decimal)RowCount);

            var opacity = opacityIncrement * 0.8M;

            return opacity;
        }
    }
}
