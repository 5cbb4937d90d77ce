/*
 * Covers a set of grid points with fewer rectangles by first turning each point into a 1x1
 * rectangle. A first pass, in row order, joins neighbours that touch horizontally. A second pass,
 * in column order, stacks runs of the same width vertically.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using QuasaRia.Core.Contracts;

namespace QuasaRia.Core.Helpers.UI
{
    public static class RectanglesHelper
    {
        #region Public methods
        
        public static IEnumerable<Rectangle> MergeCells(IEnumerable<Point> cells)
        {
            Contract.RequiresNotNull(cells, nameof(cells));

            var rectangles = new List<Rectangle>(cells.Select(c => new Rectangle(c.X, c.Y, 1, 1)));
            // Sorting by Y and then X puts each row's cells left to right, so horizontal
            // neighbours sit at adjacent indices.
            rectangles.Sort((a, b) => a.Y != b.Y ? a.Y.CompareTo(b.Y) : a.X.CompareTo(b.X));
            bool isMerged;

            // The rectangles need to be merged into as few rectangles as possible.
            do
            {
                isMerged = false;
                for (int i = 0; i < rectangles.Count - 1; i++)
                {
                    Rectangle r1 = rectangles[i];
                    Rectangle r2 = rectangles[i + 1];

                    // Duplicate points never merge, since r2.X equals r1.X, not r1.Right. After a
                    // removal the loop moves on, so cells (2,5),(3,5),(4,5) end the first sweep as
                    // widths 2 and 1. They become one 3-wide rectangle only on the repeated sweep.
                    if (r2.Y == r1.Y && r2.Height == r1.Height && r2.X == r1.Right)
                    {
                        r1.Width += r2.Width;
                        rectangles[i] = r1;
                        rectangles.RemoveAt(i + 1);
                        isMerged = true;
                    }
                }
            }
            while (isMerged);

            // Sort by X, then Y
            rectangles.Sort((a, b) => a.X != b.X ? a.X.CompareTo(b.X) : a.Y.CompareTo(b.Y));

            // Merge in the opposite direction.
            do
            {
                isMerged = false;
                for (int i = 0; i < rectangles.Count - 1; i++)
                {
                    Rectangle r1 = rectangles[i];
                    Rectangle r2 = rectangles[i + 1];

                    // X and Width must both match, so a 2-wide run at Y=1 stays apart from a
                    // 3-wide run at Y=2 that starts at the same X.
                    if (r2.X == r1.X && r2.Width == r1.Width && r2.Y == r1.Bottom)
                    {
                        r1.Height += r2.Height;
                        rectangles[i] = r1;
                        rectangles.RemoveAt(i + 1);
                        isMerged = true;
                    }
                }
            }
            while (isMerged);

            return rectangles;
        }
        
        #endregion
    }
}
