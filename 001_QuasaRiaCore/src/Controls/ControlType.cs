namespace QuasaRia.Core.Controls
{
    /// <summary>
    /// The kind of control a dimension or selection is shown with.
    /// </summary>
    public enum ControlType
    {
        Unknown = 0,
        None,
        Default,
        Text,
        TextBox,
        List,
        RadioButton,
        Simple,
        Desktop,
        DataGridView,
        Business,
        ActualsController
    }
}
