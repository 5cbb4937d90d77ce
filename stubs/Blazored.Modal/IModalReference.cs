// Stand-in for Blazored.Modal's IModalReference.
using System.Threading.Tasks;
using Blazored.Modal.Services;

namespace Blazored.Modal
{
    /// <summary>
    /// One open modal.
    /// </summary>
    public interface IModalReference
    {
        /// <summary>
        /// Completes when the modal closes.
        /// </summary>
        Task<ModalResult> Result { get; }

        /// <summary>
        /// Closes the modal as cancelled.
        /// </summary>
        void Close();

        void Close(ModalResult result);
    }
}
