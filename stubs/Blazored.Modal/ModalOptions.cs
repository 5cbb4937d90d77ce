// Stand-in for Blazored.Modal's ModalOptions, ModalSize, ModalPosition and ModalAnimationType.
namespace Blazored.Modal
{
    /// <summary>
    /// How one modal is shown.
    /// </summary>
    public class ModalOptions
    {
        /// <summary>
        /// True: the content draws its own dialog frame and backdrop; only the content is rendered.
        /// </summary>
        public bool UseCustomLayout { get; set; }

        public ModalAnimationType AnimationType { get; set; }

        public ModalSize Size { get; set; }

        public ModalPosition Position { get; set; }

        /// <summary>
        /// True: a click on the backdrop does not close the modal.
        /// </summary>
        public bool DisableBackgroundCancel { get; set; }
    }

    /// <summary>
    /// Animation name; the stand-in shows and hides modals without animating.
    /// </summary>
    public enum ModalAnimationType
    {
        FadeInOut,
        SlideInBottomGrow
    }

    public enum ModalSize
    {
        Automatic
    }

    public enum ModalPosition
    {
        Middle
    }
}
