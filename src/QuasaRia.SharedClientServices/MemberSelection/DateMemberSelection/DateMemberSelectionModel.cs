/*
 * Plain settable data for a date member selection: the selection type, a single date or a start
 * and end date, an inclusive type, and custom filter text.
 */
using System;

namespace QuasaRia.SharedClientServices.MemberSelection.DateMemberSelection
{
    public class DateMemberSelectionModel
    {
        public DateMemberSelectionType DateTypeSelected { get; set; }
        public DateTime SingleDate { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public InclusiveDateMemberSelectionType InclusiveDateTypeSelected { get; set; }
        public string CustomFilterText { get; set; }
    }
}
