/*
 * Holds a shown modal's reference so content inside it can close it.
 */
using Blazored.Modal;

namespace QuasaRia.WebReader.Components.MemberSelection
{
    public class ModalReferenceContainer
    {
        public IModalReference? ModalReference { get; set; }
    }
}
