namespace QuasaRia.Core.Controls
{
    /// <summary>
    /// The kind of control a dimension or selection is shown with.
    /// </summary>
    public enum ControlType
    {
        Unknown = 0,
        None,
        TextBox,
        RadioButton,

        // The names below say where or how a selection is asked for; each is shown with the
        // text box (member picker) control.
        Default = TextBox,
        Text = TextBox,
        List = TextBox,
        Simple = TextBox,
        Desktop = TextBox,
        DataGridView = TextBox,
        Business = TextBox,
        ActualsController = TextBox
    }
}
