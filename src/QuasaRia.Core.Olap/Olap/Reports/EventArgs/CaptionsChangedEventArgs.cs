/*
 * Event data that maps OLAP elements to new captions and applies them on request. Consumers call
 * SetCaption for each element they hold. The dictionary passed in is kept as the same instance, so
 * changes the caller makes to it later are visible here.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Events;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRia.Core.Olap.Reports.EventArgs
{
    public class CaptionsChangedEventArgs : PriorityEventHandlerEventArgs
    {
        public Dictionary<OlapElement, string> ChangedElements { get; private set; }

        public CaptionsChangedEventArgs(Dictionary<OlapElement, string> elements)
        {
            Contract.RequiresNotNull(elements, "elements");
            ChangedElements = elements;
        }

        public void SetCaption(OlapElement element)
        {
            Contract.RequiresNotNull(element, "element");

            Member member = element as Member;
            string caption;
            // The lookup uses the dictionary's key equality for OlapElement. A matched dimension
            // gets its Caption set, a matched member gets a caption override, and any other
            // matched element type throws.
            if (ChangedElements.TryGetValue(element, out caption))
            {
                if (element is Dimension)
                {
                    ((Dimension)element).Caption = caption;
                }
                else if(member != null)
                {
                    member.SetCaptionOverride(caption);
                }
                else
                {
                    // Reached only for a mapped element that is neither a Dimension nor a Member.
                    throw new System.NotImplementedException();
                }
            }
            else if(member != null)
            {
                //Find first possible match to overwrite captions from members within multiple hierarchies on a same dimension.
                Member matchedMember = ChangedElements.Keys.OfType<Member>().FirstOrDefault((m) => m.CodeValue == member.CodeValue);
                // When a member is not itself a key, the first member key with the same CodeValue,
                // in dictionary enumeration order, supplies the caption. Non-member elements that
                // are not keys are left unchanged.
                if (matchedMember != null)
                {
                    string matchedCaption = ChangedElements[matchedMember];
                    member.SetCaptionOverride(matchedCaption);
                }
            }
        }
    }
}
