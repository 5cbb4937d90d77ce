/*
 * Converts between the state of a date filter model and the OLAP members selected on a DateTime
 * dimension. ConfigureInitialState reads the members already selected and picks one selection
 * type, filling in the model fields that type needs. CalculateDateMembers goes the other way and
 * turns the model back into members. Several members, or one that fits no known case, become
 * custom filter text written by ExpressionParser.ToExpression, which CalculateDateMembers later
 * parses back with an ExpressionParser instance. The two directions share only
 * DateMemberSelectionModel, so a selection type added to one must also be handled in the other.
 */
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Data.Values;
using QuasaRia.Core.Olap.Elements.Members.Data.Values.Dates;
using QuasaRia.Core.Olap.Elements.Members.Scoped.Ranges;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.SharedClientServices.MemberSelection.DateMemberSelection;
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;

namespace QuasaRia.SharedClientServices.MemberSelection
{
    public static class DateMemberSelectionHelper
    {
        public const string AsofDateDisabledTitle = "There is no As Of Date variable defined in this report.";

        /// <summary>
        /// Chooses the model from the member count. Two or more members become a CustomFilter whose
        /// text is the expression for all of them. Exactly one member is classified by
        /// ConfigureForSingleDateMember. None gives a SingleDate of today, so an empty selection
        /// opens on today's date rather than on no filter.
        /// </summary>
        public static DateMemberSelectionModel ConfigureInitialState(IEnumerable<Member> currentSelectedMembers)
        {
            var dateselectionModel = new DateMemberSelectionModel();

            if (currentSelectedMembers.Count() > 1)
            {
                dateselectionModel.DateTypeSelected = DateMemberSelectionType.CustomFilter;
                dateselectionModel.CustomFilterText = ExpressionParser.ToExpression(currentSelectedMembers);
            }
            else if (currentSelectedMembers.Count() == 1)
            {
                // This replaces the model created above instead of filling it in, so anything set
                // on the first model is discarded.
                dateselectionModel = ConfigureForSingleDateMember(currentSelectedMembers.Single());
            }
            else
            {
                dateselectionModel.DateTypeSelected = DateMemberSelectionType.SingleDate;
                dateselectionModel.SingleDate = DateTime.Today;
            }

            return dateselectionModel;
        }

        /// <summary>
        /// Builds the members for the model's selection type. NoDateFilter returns an empty list,
        /// CustomFilter returns whatever the parser yields, each other listed type adds one member,
        /// and an unlisted type throws NotImplementedException.
        /// </summary>
        public static IEnumerable<Member> CalculateDateMembers(DateMemberSelectionModel dateselectionModel, Dimension dimension, ExpressionParser expressionParser)
        {
            // Fails with ArgumentException before any member is built if the dimension's source
            // values are not DateTime.
            Contract.Requires<ArgumentException>(dimension.DataSourceDataType == typeof(DateTime), "DateMemberSelectionHelper can only be used with dimensions on DateTimes");

            var result = new List<Member>();

            switch (dateselectionModel.DateTypeSelected)
            {
                case DateMemberSelectionType.SingleDate:
                    result.Add(CalculateSingleDateMember(dimension, dateselectionModel.SingleDate));
                    break;
                case DateMemberSelectionType.InclusiveDateRange:
                    // The range is first built from two fixed dates; for the Today and AsOfDate
                    // end types the end member is then swapped out, so EndDate is ignored in those
                    // cases. Example: a StartDate on the first of a month with DynamicDateToday
                    // yields a range from that date to a TodayMember.
                    var range = CalculateDateRangeMember(dimension, dateselectionModel.StartDate, dateselectionModel.EndDate);
                    if (dateselectionModel.InclusiveDateTypeSelected == InclusiveDateMemberSelectionType.DynamicDateToday)
                    {
                        range.EndMember = new TodayMember(dimension);
                    }
                    else if (dateselectionModel.InclusiveDateTypeSelected == InclusiveDateMemberSelectionType.AsOfDate)
                    {
                        range.EndMember = new AsOfDateMember(dimension);
                    }
                    // Runs after the end member is final, so initialization works on the swapped
                    // end rather than on the fixed EndDate member.
                    range.Initialize();
                    result.Add(range);
                    break;
                case DateMemberSelectionType.DynamicDateToday:
                    var todayMember = DateVariableMember.Get<TodayMember>(dimension);
                    result.Add(todayMember);
                    break;
                case DateMemberSelectionType.AsOfDate:
                    var asOfDateMember = DateVariableMember.Get<AsOfDateMember>(dimension);
                    result.Add(asOfDateMember);
                    break;
                case DateMemberSelectionType.NullDate:
                    var nullMember = NullMember.Get(dimension);
                    result.Add(nullMember);
                    break;
                case DateMemberSelectionType.CustomFilter:
                    // Replaces the list wholesale with the parsed members, so the result may hold
                    // any number of them.
                    result = expressionParser.ParseExpression(dateselectionModel.CustomFilterText, dimension).Members;
                    break;
                case DateMemberSelectionType.NoDateFilter:
                    // result intentionally has zero members because no date filter is applied
                    break;
                default:
                    // The exception message is the property name, not the unrecognised value.
                    throw new NotImplementedException(nameof(dateselectionModel.DateTypeSelected));
            }

            return result;
        }

        /// <summary>
        /// Maps one member to a model by testing its type in order, and the first match wins. A
        /// member that fits none of the cases, or whose value cannot be read as a date, is kept as
        /// a CustomFilter expression. A null member fails every type test and yields NoDateFilter.
        /// </summary>
        private static DateMemberSelectionModel ConfigureForSingleDateMember(Member currentlySelectedMember)
        {
            var dateselectionModel = new DateMemberSelectionModel();

            var isCustom = false;
            // This is the end type for every case that does not set one; only the range branch
            // changes it.
            dateselectionModel.InclusiveDateTypeSelected = InclusiveDateMemberSelectionType.DynamicDateToday;

            try
            {
                if (currentlySelectedMember is RangeMember range)
                {
                    dateselectionModel.DateTypeSelected = DateMemberSelectionType.InclusiveDateRange;
                    dateselectionModel.StartDate = range.StartMember.CodeValue.GetValueAsDateTime();
                    dateselectionModel.EndDate = DateTime.Now.Date;     // If the EndMember is not a Single or AsOfDate then just defalt it to todays date

                    // An end member that holds a plain DateTime value is a specific date.
                    // Otherwise the Today and AsOfDate checks decide, and any other end keeps
                    // today's date with the DynamicDateToday default.
                    if (range.EndMember.CodeValue.DotNetType == typeof(DateTime))
                    {
                        dateselectionModel.EndDate = range.EndMember.CodeValue.GetValueAsDateTime();
                        dateselectionModel.InclusiveDateTypeSelected = InclusiveDateMemberSelectionType.SpecificDate;
                    }
                    else if (range.EndMember is TodayMember)
                    {
                        dateselectionModel.InclusiveDateTypeSelected = InclusiveDateMemberSelectionType.DynamicDateToday;
                    }
                    else if (range.EndMember is AsOfDateMember)
                    {
                        dateselectionModel.InclusiveDateTypeSelected = InclusiveDateMemberSelectionType.AsOfDate;
                    }
                }
                else if (currentlySelectedMember is TodayMember)
                {
                    dateselectionModel.DateTypeSelected = DateMemberSelectionType.DynamicDateToday;
                }
                else if (currentlySelectedMember is AsOfDateMember)
                {
                    dateselectionModel.DateTypeSelected = DateMemberSelectionType.AsOfDate;
                }
                else if (currentlySelectedMember is NullMember)
                {
                    dateselectionModel.DateTypeSelected = DateMemberSelectionType.NullDate;
                }
                else if (currentlySelectedMember is AttributeMember singleMember)
                {
                    dateselectionModel.DateTypeSelected = DateMemberSelectionType.SingleDate;
                    dateselectionModel.SingleDate = singleMember.CodeValue.GetValueAsDateTime();
                }
                else
                {
                    isCustom = true;
                }
            }
            catch (FormatException)
            {
                // Reached when a CodeValue cannot be converted to a date; the selection type set
                // inside the try is replaced below by CustomFilter.
                isCustom = true;
            }

            if (isCustom)
            {
                if (currentlySelectedMember != null)
                {
                    dateselectionModel.DateTypeSelected = DateMemberSelectionType.CustomFilter;
                    dateselectionModel.CustomFilterText = ExpressionParser.ToExpression(new Member[] { currentlySelectedMember });
                }
                else
                {
                    dateselectionModel.DateTypeSelected = DateMemberSelectionType.NoDateFilter;
                }
            }

            return dateselectionModel;
        }

        private static RangeMember CalculateDateRangeMember(Dimension dimension, DateTime start, DateTime end)
        {
            // Each end passes the same date as both Variant arguments. The RangeMember is returned
            // without calling Initialize, which CalculateDateMembers does after it may have
            // replaced the end.
            Member startMember = dimension.CreateNonDatabaseMember(new Variant(start), new Variant(start));
            Member endMember = dimension.CreateNonDatabaseMember(new Variant(end), new Variant(end));
            return new RangeMember(startMember, endMember);
        }

        private static Member CalculateSingleDateMember(Dimension dimension, DateTime date)
        {
            return dimension.CreateNonDatabaseMember(new Variant(date), new Variant(date));
        }

    }

}
