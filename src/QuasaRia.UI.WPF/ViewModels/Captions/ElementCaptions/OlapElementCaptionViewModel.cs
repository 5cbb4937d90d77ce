/*
 * Base for view models that pair one ElementCaption with an OLAP element. It holds the shared
 * caption text, the selection flag and the library subscription state. Create picks the concrete
 * subclass from the runtime type of the caption key. Subclasses resolve the element, fill the
 * protected element and originalElementName fields, and supply reset, paste and element checks.
 * Validate runs the subclass's element check first and checks the caption only once an element
 * exists.
 */
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Library;
using QuasaRia.Core.Olap.Reports.Captions;
using QuasaRia.Core.Olap.Reports.Captions.ElementCaptionKeys;
using QuasaRia.Core.Olap.Reports.Plugins;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Validation;
using QuasaRia.UI.WPF.ViewModels.Library;
using Humanizer;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRia.UI.WPF.ViewModels.Captions.ElementCaptions
{
    public abstract class OlapElementCaptionViewModel : QuasaRiaViewModel, ILibraryObjectViewModel
    {
        /// <summary>
        /// Set by subclasses and read by Validate, which dereferences it only after ValidateElement
        /// has passed.
        /// </summary>
        protected OlapElement element;
        protected string originalElementName;
        private bool isSelected;

        /// <summary>
        /// A snapshot of the subscription state taken at construction. SubscriptionStatusChanged
        /// compares it with the live flag.
        /// </summary>
        protected bool wasOriginallySubscribed;
        protected bool isSubscribedFromLibrary;

        public OlapElement Element { get { return this.element; } }

        public virtual string Caption
        {
            get { return this.ElementCaption.Caption; }
            set
            {
                // The comparison uses the possibly overridden getter. So when nothing is stored,
                // assigning exactly the fallback text a subclass shows counts as no change, and
                // nothing is saved.
                if (this.Caption != value)
                {
                    this.ElementCaption.Caption = value;
                    this.RaisePropertyChanged(() => this.Caption);
                }
            }
        }

        public virtual string OriginalElementName
        {
            get { return this.originalElementName; }
        }

        /// <summary>
        /// The dimension and member view models override this with D and M.
        /// </summary>
        public virtual string LetterBall { get { return "D"; } }

        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }
            set
            {
                if (this.isSelected != value)
                {
                    this.isSelected = value;
                    this.RaisePropertyChanged(() => this.IsSelected);
                }
            }
        }

        /// <summary>
        /// ElementCaption - the OlapElementCaptionViewModel uses the ElementCaption as the "model"
        /// in a number of places to perform tasks that are shared between the library instance of the
        /// ElementCaption and the ElementCaption instance on a Report or a clipboard element (which is
        /// essentially a cached version of a report element.
        /// </summary>
        public ElementCaption ElementCaption { get; private set; }

        public Guid Id
        {
            get { return this.ElementCaption.Id; }
        }

        public string Name
        {
            get { return this.ElementCaption.Name; }
        }

        public bool IsSubscribedFromLibrary
        {
            get { return this.isSubscribedFromLibrary; }
            set
            {
                if (this.IsSubscribedFromLibrary != value)
                {
                    this.isSubscribedFromLibrary = value;
                    this.RaisePropertyChanged(() => this.IsSubscribedFromLibrary);
                }
            }
        }

        public bool SubscriptionStatusChanged
        {
            get { return this.wasOriginallySubscribed != this.isSubscribedFromLibrary; }
        }

        public ILibraryObject LibraryObject
        {
            get { return this.ElementCaption; }
        }

        public OlapElementCaptionViewModel(ElementCaption elementCaption, OlapReport report)
        {
            this.ElementCaption = elementCaption;
            // An empty Id skips the library lookup and leaves both flags false.
            // SubscriptionStatusChanged then stays false until IsSubscribedFromLibrary is changed.
            if (elementCaption.Id != Guid.Empty)
            {
                this.isSubscribedFromLibrary = LibraryPlugin.IsSubscribed(elementCaption.Id, report);
                this.wasOriginallySubscribed = this.isSubscribedFromLibrary;
            }
        }

        /// <summary>
        /// Chooses the view model from the key's runtime type. Any other key type throws
        /// NotImplementedException. A null key throws NullReferenceException when its type is read
        /// for the message.
        /// </summary>
        public static OlapElementCaptionViewModel Create(ElementCaption elementCaption, OlapReport report)
        {
            OlapElementCaptionViewModel result;

            if (elementCaption.ElementCaptionKey is MemberElementCaptionKey)
            {
                result = new Elements.MemberCaptionViewModel(elementCaption, report);
            }
            else if (elementCaption.ElementCaptionKey is DimensionCaptionKey)
            {
                result = new Elements.DimensionCaptionViewModel(elementCaption, report);
            }
            else
            {
                throw new NotImplementedException(string.Format("Unknown element type: {0}.", (object)elementCaption.ElementCaptionKey.GetType()));
            }

            return result;
        }

        public abstract void ResetNonPersistables(OlapResetNonPersistablesEventArgs args);

        public abstract string CanPasteMessage(OlapReport report);

        public virtual IEnumerable<ValidationMessage> Validate()
        {
            List<ValidationMessage> result = new List<ValidationMessage>();
            // The caption is checked only once an element exists, so the message below never
            // dereferences a null Element.
            if (this.ValidateElement(result))
            {
                if (string.IsNullOrWhiteSpace(this.Caption))
                {
                    // The element's type name is turned into lower-case words. A Dimension
                    // element, for example, gives "The caption is blank for dimension '...'".
                    string message = "The caption is blank for " + this.Element.GetType().Name.Humanize(LetterCasing.LowerCase) + " '" + this.Element.UniqueName.RemoveSquareBrackets() + "'.";
                    result.Add(new ValidationMessage { Message = message, Level = ValidationLevel.Error });
                }
            }

            return result.AsEnumerable();
        }

        protected abstract bool ValidateElement(List<ValidationMessage> result);

        public void RegenerateLibraryObjectId()
        {
            this.ElementCaption.RegenerateLibraryObjectId();
        }
    }
}
