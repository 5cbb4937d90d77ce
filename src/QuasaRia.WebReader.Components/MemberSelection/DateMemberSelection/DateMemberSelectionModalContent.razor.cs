/*
 * Renders a Blazor modal dialog by hand with RenderTreeBuilder, in which the user picks what kind
 * of date filter a member selection uses and enters its dates. Every radio, date input and text
 * box writes straight into the ViewModel parameter as the user acts, so the dialog edits that
 * object in place rather than a copy. Two radio groups are nested: the outer one binds DateType
 * and wraps the inner one, which binds InclusiveDateType and wraps all rows, and the name given to
 * each radio decides which group it belongs to. The setters behind both groups call
 * StateHasChanged, so the disabled flags that depend on the current choice are recomputed on the
 * next render. OK submits the EditForm and closes the modal reference with an Ok result once
 * data-annotation validation passes; Cancel, the close icon and the backdrop all close it with a
 * Cancel result.
 */
using Blazored.Modal;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Options;
using QuasaRia.SharedClientServices.MemberSelection;
using QuasaRia.WebReader.Components.DependencyInjection;
using System;
using System.Globalization;
using System.Linq.Expressions;
using Microsoft.Extensions.Logging;

namespace QuasaRia.WebReader.Components.MemberSelection.DateMemberSelection
{
    /// <summary>
    /// Depends on both required parameters and the cascading modal instance being set before the
    /// first render, since every render and click handler dereferences them without checks.
    /// </summary>
    public class DateMemberSelectionModalContent : QuasaRiaServicesComponentBase
    {
        /// <summary>
        /// The same pattern formats the value written into each date input and parses the value
        /// that comes back in its change event, so both directions stay in the yyyy-MM-dd shape
        /// that HTML date inputs exchange.
        /// </summary>
        private const string DateFormat = "yyyy-MM-dd";
        private const string AsOfDateUnavailableTitle = "There is no As Of Date variable defined in this report.";

        /// <summary>
        /// Emitted as raw markup after the dialog on every render; its selectors target class names
        /// used in the render methods below (radio-input, radio-input-inline, CustomFilter,
        /// okCancel, row), so renaming one side means renaming the other.
        /// </summary>
        private const string ModalStyle =
            "<style>\n    .modal-dialog {\n        z-index: 1050;\n    }\n\n    div.radio-input {\n        height: 32px;\n    }\n\n" +
            "    div.row {\n        height: 40px;\n    }\n\n    span.radio-input-inline {\n        display: inline-block;\n        width: 200px;\n    }\n\n" +
            "    input.CustomFilter {\n        width: 500px;\n    }\n\n    div.okCancel {\n        display: flex;\n        justify-content: flex-end;\n" +
            "        gap: 10px;\n        height: 36px;\n    }\n</style>";

        /// <summary>
        /// Only the Title is read from the cascaded instance; closing goes through
        /// ModalReferenceContainer instead.
        /// </summary>
        [CascadingParameter] private BlazoredModalInstance BlazoredModal { get; set; }
        [Parameter, EditorRequired] public DateMemberSelectionViewModel ViewModel { get; set; }
        /// <summary>
        /// Must hold a ModalReference by the time any button is clicked, because both
        /// HandleValidSubmit and CancelButton_Click call Close on it.
        /// </summary>
        [Parameter, EditorRequired] public ModalReferenceContainer ModalReferenceContainer { get; set; }

        /// <summary>
        /// Wraps ViewModel.DateType so the outer radio group's ValueChanged both stores the choice
        /// and forces a re-render; without the re-render the date inputs and inclusive radios would
        /// keep the disabled state computed for the previous choice.
        /// </summary>
        private DateMemberSelectionType InputRadioDateType 
        { 
            get => ViewModel.DateType;
            set
            {
                ViewModel.DateType = value;
                RadioSelectionChanged();
            }
        }
        
        /// <summary>
        /// Same pattern as InputRadioDateType for the inner group, storing the end-of-range choice
        /// in ViewModel.InclusiveDateType.
        /// </summary>
        private InclusiveDateMemberSelectionType InputRadioInclusiveDateType 
        {
            get => ViewModel.InclusiveDateType;
            set
            {
                ViewModel.InclusiveDateType = value;
                RadioSelectionChanged();
            }
        }

        /// <summary>
        /// Sequence numbers are fixed literals per call site so Blazor's diffing can match frames
        /// between renders; they must stay constant and increasing within this method, and the
        /// Open/Close calls must stay balanced in the order shown.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "modal show d-block animate__animated animate__fadeIn");
            builder.AddAttribute(2, "tabindex", "-1");
            builder.AddAttribute(3, "role", "dialog");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "modal-backdrop show");
            // A click on the backdrop counts as a cancel, the same as the close icon and the
            // Cancel button.
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButton_Click));
            builder.CloseElement();

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "modal-dialog modal-lg modal-fullscreen-lg-down");
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "modal-content");

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "modal-header");
            builder.OpenElement(13, "h4");
            builder.AddAttribute(14, "class", "title mx-auto");
            builder.AddContent(15, BlazoredModal.Title);
            builder.CloseElement();
            builder.OpenElement(16, "span");
            builder.AddAttribute(17, "button");
            builder.AddAttribute(18, "class", "px-2 cursor-pointer hover-grow");
            builder.AddAttribute(19, "title", "Close");
            builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButton_Click));
            builder.AddMarkupContent(21, "<i class=\"fa-solid fa-xmark fa-lg\"></i>");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "modal-body");
            builder.OpenComponent<EditForm>(24);
            builder.AddComponentParameter(25, "class", "container-md");
            // The EditForm validates ViewModel itself, so the data annotations on the view model
            // decide whether OK reaches HandleValidSubmit.
            builder.AddComponentParameter(26, nameof(EditForm.Model), ViewModel);
            builder.AddComponentParameter(27, nameof(EditForm.OnValidSubmit), EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
            // The EditContext argument is ignored; the lambda only hands back RenderFormContent as
            // the form's body.
            builder.AddComponentParameter(28, nameof(EditForm.ChildContent), (RenderFragment<EditContext>)(context => RenderFormContent));
            builder.CloseComponent();
            builder.CloseElement();

            // These three closes end modal-content, modal-dialog and the outer modal div, in that
            // order.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // The style block is a sibling after the outer modal div, not inside it.
            builder.AddMarkupContent(29, ModalStyle);
        }

        private void RenderFormContent(RenderTreeBuilder builder)
        {
            // The validator and summary are placed before the inputs so validation messages appear
            // at the top of the form and OnValidSubmit fires only when the model passes.
            builder.OpenComponent<DataAnnotationsValidator>(0);
            builder.CloseComponent();
            builder.OpenComponent<ValidationSummary>(1);
            builder.CloseComponent();

            // The outer group binds DateType, and its child content is the inner group, so every
            // row rendered below sits inside both groups.
            builder.OpenComponent<InputRadioGroup<DateMemberSelectionType>>(2);
            builder.AddComponentParameter(3, "Name", "dateType");
            builder.AddComponentParameter(4, "Value", InputRadioDateType);
            builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<DateMemberSelectionType>(this, value => InputRadioDateType = value));
            // ValueExpression is required by InputRadioGroup to identify the bound field for the
            // EditContext; it points at the wrapper property, not the view model.
            builder.AddComponentParameter(6, "ValueExpression", (Expression<Func<DateMemberSelectionType>>)(() => InputRadioDateType));
            builder.AddComponentParameter(7, "ChildContent", (RenderFragment)RenderInclusiveRadioGroup);
            builder.CloseComponent();

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "row pt-2");
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "okCancel");
            // OK is a submit button, so clicking it runs EditForm validation and then
            // HandleValidSubmit; Cancel below is type button so it never submits.
            builder.AddMarkupContent(12, "<button class=\"btn btn-fc-primary\" type=\"submit\">OK</button>");
            builder.OpenElement(13, "button");
            builder.AddAttribute(14, "class", "btn btn-secondary");
            builder.AddAttribute(15, "type", "button");
            builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButton_Click));
            builder.AddContent(17, "Cancel");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        private void RenderInclusiveRadioGroup(RenderTreeBuilder builder)
        {
            // The inner group binds InclusiveDateType; radios named inclusiveDateType bind here,
            // while radios named dateType reach past it to the outer group.
            builder.OpenComponent<InputRadioGroup<InclusiveDateMemberSelectionType>>(0);
            builder.AddComponentParameter(1, "Name", "inclusiveDateType");
            builder.AddComponentParameter(2, "Value", InputRadioInclusiveDateType);
            builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<InclusiveDateMemberSelectionType>(this, value => InputRadioInclusiveDateType = value));
            builder.AddComponentParameter(4, "ValueExpression", (Expression<Func<InclusiveDateMemberSelectionType>>)(() => InputRadioInclusiveDateType));
            // All row markup is the child content of this inner group.
            builder.AddComponentParameter(5, "ChildContent", (RenderFragment)RenderRadioRows);
            builder.CloseComponent();
        }

        private void RenderRadioRows(RenderTreeBuilder builder)
        {
            // Computed once per render; the inclusive end radios and both range date inputs share
            // it, so they all enable only while DateType is InclusiveDateRange.
            var isInclusiveDisabled = ViewModel.DateType != DateMemberSelectionType.InclusiveDateRange;

            // Show all dates
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "col-4 pt-2");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "radio-input");
            // Passing no disabled argument leaves the top-level date-type radios always enabled.
            AddRadio(builder, 6, "NoDateFilter", "dateType", DateMemberSelectionType.NoDateFilter);
            builder.AddMarkupContent(7, "<label for=\"NoDateFilter\">Show All Dates</label>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Single date
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "row");
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "col-4 pt-2");
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "radio-input");
            builder.OpenElement(16, "span");
            builder.AddAttribute(17, "class", "radio-input-inline");
            AddRadio(builder, 18, "Single", "dateType", DateMemberSelectionType.SingleDate);
            builder.AddMarkupContent(19, "<label for=\"Single\">Single Date</label>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "col-4 pt-2");
            // The single date input is disabled unless SingleDate is chosen; its value still lives
            // in the view model while disabled, so an earlier entry survives switching away and
            // back.
            AddDateInput(builder, 22, ViewModel.DateType != DateMemberSelectionType.SingleDate, ViewModel.SingleDateTime, value => ViewModel.SingleDateTime = value);
            builder.CloseElement();
            builder.CloseElement();

            // Inclusive date range
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "row");
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "col-4 pt-2");
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "radio-input");
            builder.OpenElement(36, "span");
            builder.AddAttribute(37, "class", "radio-input-inline");
            AddRadio(builder, 38, "InclusiveDateRange", "dateType", DateMemberSelectionType.InclusiveDateRange);
            builder.AddMarkupContent(39, "<label for=\"InclusiveDateRange\">Inclusive Date Range</label>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "col-3 pt-2");
            // Start of the range, enabled only while InclusiveDateRange is selected.
            AddDateInput(builder, 42, isInclusiveDisabled, ViewModel.InclusiveDateRangeStart, value => ViewModel.InclusiveDateRangeStart = value);
            builder.CloseElement();
            builder.AddMarkupContent(43, "<div class=\"col-1 pt-2\"><label>To</label></div>");
            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "col-4 pt-2 border-start border-top border-end rounded-top");
            // First of three end-of-range choices (specific date, today, as of date) that sit in
            // the bordered column and belong to the inner group.
            AddRadio(builder, 46, "inclusiveSingle", "inclusiveDateType", InclusiveDateMemberSelectionType.SpecificDate, isInclusiveDisabled);
            // The end date input is disabled by the range choice only, not by whether SpecificDate
            // is the selected end type.
            AddDateInput(builder, 47, isInclusiveDisabled, ViewModel.InclusiveDateRangeEnd, value => ViewModel.InclusiveDateRangeEnd = value);
            builder.CloseElement();
            builder.CloseElement();

            // Today's date
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "row");
            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "col-4 pt-2");
            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "radio-input");
            AddRadio(builder, 56, "DynamicDateToday", "dateType", DateMemberSelectionType.DynamicDateToday);
            builder.AddMarkupContent(57, "<label for=\"DynamicDateToday\">Today's date (Dynamic)</label>");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(58, "div");
            builder.AddAttribute(59, "class", "col-4 offset-4 pt-2 border-start border-end");
            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "radio-input");
            // Picking Today here only sets InclusiveDateType; the outer DateType stays
            // InclusiveDateRange.
            AddRadio(builder, 62, "inclusiveDynamicDateToday", "inclusiveDateType", InclusiveDateMemberSelectionType.DynamicDateToday, isInclusiveDisabled);
            builder.AddMarkupContent(63, "<label for=\"inclusiveDynamicDateToday\">Today's date (Dynamic)</label>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // As of date
            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "class", "row");
            builder.OpenElement(72, "div");
            builder.AddAttribute(73, "class", "col-4 pt-2");
            builder.OpenElement(74, "div");
            builder.AddAttribute(75, "class", "radio-input");
            // When the report has no As of Date variable, a plain disabled HTML radio with a
            // tooltip is drawn instead; it belongs to no radio group, so AsOfDate cannot be chosen
            // from this dialog.
            if (ViewModel.IsAsOfDateEnabled)
            {
                AddRadio(builder, 76, "AsOfDate", "dateType", DateMemberSelectionType.AsOfDate);
                builder.AddMarkupContent(77, "<label for=\"AsOfDate\">As of Date</label>");
            }
            else
            {
                AddUnavailableAsOfDate(builder, 78, "AsOfDate");
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(80, "div");
            builder.AddAttribute(81, "class", "col-4 offset-4 pt-2 border-start border-bottom border-end rounded-bottom");
            builder.OpenElement(82, "div");
            builder.AddAttribute(83, "class", "radio-input");
            // The same availability check applies to the inclusive end choice, independently of
            // isInclusiveDisabled.
            if (ViewModel.IsAsOfDateEnabled)
            {
                AddRadio(builder, 84, "inclusiveAsOfDate", "inclusiveDateType", InclusiveDateMemberSelectionType.AsOfDate, isInclusiveDisabled);
                builder.AddMarkupContent(85, "<label for=\"inclusiveAsOfDate\">As of Date</label>");
            }
            else
            {
                AddUnavailableAsOfDate(builder, 86, "inclusiveAsOfDate");
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Null date
            builder.OpenElement(90, "div");
            builder.AddAttribute(91, "class", "row");
            builder.OpenElement(92, "div");
            builder.AddAttribute(93, "class", "col-4 pt-2");
            builder.OpenElement(94, "div");
            builder.AddAttribute(95, "class", "radio-input");
            AddRadio(builder, 96, "NullDate", "dateType", DateMemberSelectionType.NullDate);
            builder.AddMarkupContent(97, "<label for=\"NullDate\">Null Date</label>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Custom filter
            builder.OpenElement(100, "div");
            builder.AddAttribute(101, "class", "row");
            builder.OpenElement(102, "div");
            builder.AddAttribute(103, "class", "col-12 pt-2");
            // When ShowCustomFilter is false the row and column divs still render, only empty.
            if (ViewModel.ShowCustomFilter)
            {
                builder.OpenElement(104, "div");
                builder.AddAttribute(105, "class", "radio-input");
                builder.OpenElement(106, "span");
                builder.AddAttribute(107, "class", "radioInput");
                AddRadio(builder, 108, "CustomFilter", "dateType", DateMemberSelectionType.CustomFilter);
                builder.AddMarkupContent(109, "<label for=\"CustomFilter\">Custom Filter</label>");
                builder.CloseElement();
                builder.OpenComponent<InputText>(110);
                builder.AddComponentParameter(111, "class", "form-control-sm CustomFilter");
                // The text box is disabled unless CustomFilter is the chosen date type.
                builder.AddComponentParameter(112, "disabled", ViewModel.DateType != DateMemberSelectionType.CustomFilter);
                builder.AddComponentParameter(113, "Value", ViewModel.CustomFilterText);
                builder.AddComponentParameter(114, "ValueChanged", EventCallback.Factory.Create<string>(this, value => ViewModel.CustomFilterText = value));
                // ValueExpression ties the text box to CustomFilterText so the EditContext can
                // track and validate that field.
                builder.AddComponentParameter(115, "ValueExpression", (Expression<Func<string>>)(() => ViewModel.CustomFilterText));
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// The region scopes the helper's own sequence numbers (0 to 5) under the caller's
        /// sequence, letting one helper be called at many positions in a render method without
        /// number clashes.
        /// </summary>
        private static void AddRadio<TValue>(RenderTreeBuilder builder, int sequence, string id, string name, TValue value, bool? disabled = null)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<InputRadio<TValue>>(0);
            builder.AddComponentParameter(1, "class", "form-check-input");
            builder.AddComponentParameter(2, "id", id);
            builder.AddComponentParameter(3, "Name", name);
            builder.AddComponentParameter(4, "Value", value);
            // A null disabled value omits the parameter entirely rather than passing false, so
            // those radios carry no disabled attribute at all.
            if (disabled.HasValue)
            {
                builder.AddComponentParameter(5, "disabled", disabled.Value);
            }
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Builds a plain date input instead of an InputDate component, wiring two-way binding by
        /// hand: the value is formatted with DateFormat in the invariant culture, and the change
        /// event parses the text back and passes it to setValue.
        /// </summary>
        private void AddDateInput(RenderTreeBuilder builder, int sequence, bool disabled, DateTime value, Action<DateTime> setValue)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "input");
            builder.AddAttribute(1, "class", "form-control-sm");
            builder.AddAttribute(2, "type", "date");
            builder.AddAttribute(3, "disabled", disabled);
            builder.AddAttribute(4, "value", BindConverter.FormatValue(value, DateFormat, CultureInfo.InvariantCulture));
            // The binder receives the current value and the same format and culture used for
            // display, so formatting and parsing stay symmetric.
            builder.AddAttribute(5, "onchange", EventCallback.Factory.CreateBinder(this, setValue, value, DateFormat, CultureInfo.InvariantCulture));
            // Marks the change event as updating the value attribute, so the renderer keeps the
            // DOM value in step with what the binder stored.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Pure markup with no binding; the id only links the label to the disabled input, and the
        /// title on the wrapping div carries the explanation tooltip.
        /// </summary>
        private static void AddUnavailableAsOfDate(RenderTreeBuilder builder, int sequence, string id)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "title", AsOfDateUnavailableTitle);
            builder.AddMarkupContent(2, $"<input class=\"form-check-input\" id=\"{id}\" type=\"radio\" disabled>");
            builder.AddMarkupContent(3, $"<label for=\"{id}\">As of Date</label>");
            builder.CloseElement();
            builder.CloseRegion();
        }

        private void HandleValidSubmit()
        {
            // Runs only after validation passes; the Ok result carries no data, so the chosen
            // settings are available only through the already-modified ViewModel.
            var result = ModalResult.Ok();
            ModalReferenceContainer.ModalReference.Close(result);
        }

        private void CancelButton_Click()
        {
            // Closing with Cancel does not undo edits: every input has already written into
            // ViewModel, so any rollback must happen outside this component.
            var result = ModalResult.Cancel();
            ModalReferenceContainer.ModalReference.Close(result);
        }

        private void RadioSelectionChanged()
        {
            // Triggers the re-render that refreshes all the disabled flags derived from DateType.
            StateHasChanged();
        }
    }
}
