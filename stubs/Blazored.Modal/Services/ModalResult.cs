// Stand-in for Blazored.Modal's ModalResult.
namespace Blazored.Modal.Services
{
    /// <summary>
    /// How a modal was closed: confirmed (OK) or cancelled.
    /// </summary>
    public class ModalResult
    {
        private ModalResult(bool confirmed)
        {
            this.Confirmed = confirmed;
        }

        public bool Confirmed { get; }

        public static ModalResult Ok() => new ModalResult(true);

        public static ModalResult Cancel() => new ModalResult(false);
    }
}
