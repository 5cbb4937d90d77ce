/*
 * Holds the editable state of a simple text prompt for binding: a label, the entered text, a
 * length limit and whether input spans several lines. Each setter stores a new value and raises a
 * change notification only when the value differs from the current one, so assigning the same
 * value again stays silent. TextBoxHeight has no field of its own and is derived from Multiline on
 * every read.
 */
using QuasaRia.Core.Contracts;

namespace QuasaRia.UI.WPF.ViewModels.Prompt
{
    /// <summary>
    /// Represents the model for a simple prompt such as requesting the name of a report before saving.
    /// </summary>
    public class PromptViewModel : QuasaRiaViewModel
    {
        private string labelText = "Label:";
        public string LabelText
        {
            get
            {
                return labelText;
            }
            set
            {
                if (value != labelText)
                {
                    labelText = value;
                    RaisePropertyChanged(() => LabelText);
                }
            }
        }


        private string textValue = string.Empty;
        public string TextValue
        {
            get
            {
                return textValue;
            }
            set
            {
                // Null is checked by contract before the comparison, and the field starts as an
                // empty string, so the text begins empty rather than null.
                Contract.RequiresNotNull(value, nameof(value));

                if (value != textValue)
                {
                    textValue = value;
                    RaisePropertyChanged(() => TextValue);
                }
            }
        }


        /// <summary>
        /// Starts at int.MaxValue, which leaves the input length effectively unbounded until a
        /// caller sets a limit.
        /// </summary>
        private int maxLength = int.MaxValue;
        public int MaxLength
        {
            get
            {
                return maxLength;
            }
            set
            {
                if (value != maxLength)
                {
                    maxLength = value;
                    RaisePropertyChanged(() => MaxLength);
                }
            }
        }


        private bool multiline;
        public bool Multiline
        {
            get
            {
                return multiline;
            }
            set
            {
                if (multiline != value)
                {
                    multiline = value;
                    RaisePropertyChanged(() => Multiline);
                }
            }
        }

        public int TextBoxHeight
        {
            get
            {
                // Gives 100 when Multiline is true and 25 for a single line, recomputed on every
                // read.
                return Multiline ? 100 : 25;
            }
        }
    }
}
