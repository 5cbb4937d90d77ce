/*
 * Edits a report's summary, description and always-show-on-open flag: SetReport copies them from
 * report.Properties into observable properties, and Save writes the current values back. Summary
 * is cut to the report's maximum summary length on every set. A plain-text description is
 * converted on load into FlowDocument XAML with one paragraph per line so a rich-text editor can
 * show it. Save uses the report stored by SetReport, so SetReport must run first.
 */
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Reports;
using QuasaRia.Core.Xml;
using Humanizer;

namespace QuasaRia.UI.WPF.ViewModels.ReportProperties
{
    public class ReportDescriptionViewModel : QuasaRiaViewModel
    {
        private string summary;
        private string description;
        private bool alwaysShow;
        private bool richTextEditMode;
        private Report report;

        public string Summary
        {
            get => summary;
            set
            {
                // Truncation happens before the equality check, so the value compared and stored
                // is always the shortened one.
                var trimmedSummary = TruncateSummary(value);
                if (summary == trimmedSummary)
                {
                    return;
                }

                summary = trimmedSummary;

                RaisePropertyChanged(() => Summary);
            }
        }

        public string Description
        {
            get => description;
            set
            {
                if (description == value)
                {
                    return;
                }

                description = value;

                RaisePropertyChanged(() => Description);
            }
        }

        public bool AlwaysShow
        {
            get => alwaysShow;
            set
            {
                if (alwaysShow == value)
                {
                    return;
                }

                alwaysShow = value;

                RaisePropertyChanged(() => AlwaysShow);
            }
        }

        public bool RichTextEditMode
        {
            get => richTextEditMode;
            set
            {
                if (richTextEditMode == value)
                {
                    return;
                }

                richTextEditMode = value;

                RaisePropertyChanged(() => RichTextEditMode);
            }
        }

        public void SetReport(Report report)
        {
			QuasaRia.Core.Contracts.Contract.RequiresNotNull(report, "report");

			this.report = report;

            // Each newly loaded report starts out of rich-text edit mode.
            RichTextEditMode = false;
            Summary = report.Properties.Summary;
            // A null or empty description is taken over as it stands.
            if (!string.IsNullOrEmpty(report.Properties.Description))
            {
                var flowDocumentStartFragment = "<FlowDocument"; //this is what we look for to see if the text has rich formatting   
                var defaultParagraphsFlowDocument = "<?xml version=\"1.0\" encoding=\"utf-8\"?><FlowDocument PagePadding=\"2,2,2,2\" AllowDrop=\"True\" xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"><Paragraph>";

                var descriptionText = report.Properties.Description;

                if (!descriptionText.Contains(flowDocumentStartFragment))  //This is a standard string or textblock we just need to convert any end line breaks into paragraph elements.
                {
                    // Escaping comes before the line breaks are replaced, so characters such as &
                    // and < in the text become entities while the inserted Paragraph tags stay
                    // markup; for example "A & B" then a CRLF then "C" ends as <Paragraph>A &amp;
                    // B</Paragraph><Paragraph>C</Paragraph> inside the FlowDocument.
                    var encodedString = System.Security.SecurityElement.Escape(descriptionText);
                    // Only the carriage-return and line-feed pair splits paragraphs; a lone line
                    // feed stays inside the current paragraph.
                    var paragraphs = encodedString.Replace("\r\n", "</Paragraph><Paragraph>");
                    descriptionText = defaultParagraphsFlowDocument + paragraphs + "</Paragraph></FlowDocument>"; 
                }
                Description = descriptionText;
            }
            else
            {
                Description = report.Properties.Description;
            }
            AlwaysShow = report.Properties.AlwaysShowOnOpen;
        }

        public void Save()
        {
            // These write the backing fields, so a plain-text description loaded by SetReport is
            // saved back as the wrapped FlowDocument XAML even if the user never edited it.
            report.Properties.Summary = summary;
			report.Properties.Description = description;
            report.Properties.AlwaysShowOnOpen = alwaysShow;
        }

        private static string TruncateSummary(string value)
        {
            var maximumLength = Core.Reports.ReportProperties.MaxSummaryLength;
            // The null-conditional comparison is false for null, so null is returned as is; longer
            // values lose characters from the right end so they fit the limit.
            if (value?.Length > maximumLength)
            {
                value = value.Truncate(maximumLength, Truncator.FixedNumberOfCharacters, TruncateFrom.Right);
            }

            return value;
        }
    }
}
