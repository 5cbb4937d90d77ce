/*
 * Carries the selected dimension for a selection event and checks it with Contract.RequiresNotNull
 * before storing it.
 */
using System;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements.Dimensions;

namespace QuasaRia.UI.WPF.Views.Generic.Dimensions;

public class DimensionSelectedEventArgs : EventArgs
{
    public Dimension Dimension { get; private set; }

    public DimensionSelectedEventArgs(Dimension dimension)
    {
        Contract.RequiresNotNull(dimension, nameof(dimension));

        this.Dimension = dimension;
    }
}
