/*
 * Edits the bucketing dimensions of an OLAP report. SetReport loads view models from the report's
 * bucketing plugin and starts library change tracking on them. The add commands (weekly, monthly,
 * daily, custom and aging) build a dimension with preset members, create its view model and add it
 * only after the user picks a related dimension. Cut, copy and paste go through a private
 * clipboard format, and ViewLibrary hands the same collection to the library view. Validate and
 * then Save write the edited list back to the report, but only if library changes were handled
 * without failure; SetReport must run before Save or ViewLibrary.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Library;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Bucketing;
using QuasaRia.Core.Olap.Elements.Dimensions.Bucketing.Dates;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Bucketing.Dates;
using QuasaRia.Core.Olap.Library;
using QuasaRia.Core.Olap.Reports.Plugins;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Security;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.UI.WPF.Dialogs;
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.UI.WPF.Helpers.Clipboard;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.Helpers.Library;
using QuasaRia.UI.WPF.ViewModels.Bucketing.Dates;
using QuasaRia.UI.WPF.ViewModels.Bucketing.Dates.Aging;
using QuasaRia.UI.WPF.ViewModels.Library;
using QuasaRia.UI.WPF.ViewModels.Messages;
using QuasaRia.UI.WPF.Views.Library;
using QuasaRia.UI.WPF.Views.Prompt;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Humanizer;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.Core.Serialization.Reports;
using QuasaRia.Core.Settings;
using CollectionMoveExtensions = QuasaRia.UI.WPF.Helpers.ObservableCollectionExtensions;

namespace QuasaRia.UI.WPF.ViewModels.Bucketing
{
    public class BucketingViewModel : QuasaRiaViewModel
    {
        /// <summary>
        /// Shared by Cut, Copy, CanPaste and Paste, so paste only accepts data that these methods
        /// put on the clipboard under this name.
        /// </summary>
        private const string fcClipboardIdentifier = "FCBucketDimensions";

        /// <summary>
        /// Set by SetReport; new view models, ViewLibrary, Paste and Save all read it, so they
        /// depend on SetReport having run first.
        /// </summary>
        private OlapReport report;

        /// <summary>
        /// Created in SetReport from the dimensions loaded there, and used in Save and by the
        /// library view to find what changed since loading.
        /// </summary>
        private LibraryChangeTracker libraryChangeTracker;

        public MessagePanelViewModel MessagePanelViewModel { get; } = new MessagePanelViewModel();

        /// <summary>
        /// Read once from the app settings in the constructor and copied into each dimension view
        /// model as CreateViewModel builds it.
        /// </summary>
        public bool AdvancedFeaturesEnabled { get; private set; }

        /// <summary>
        /// The order of this collection is the order that Save passes to the report; the move
        /// commands reorder it in place.
        /// </summary>
        public ObservableCollection<BucketingDimensionViewModel> Dimensions { get; } = new ObservableCollection<BucketingDimensionViewModel>();

        /// <summary>
        /// Is null when no dimension is selected and also when two or more are selected, since the
        /// getter accepts exactly one.
        /// </summary>
        public BucketingDimensionViewModel SelectedDimension
        {
            get
            {
                // We can only have one selected dimension.  We may have more than that if it's currently being initialized.
                BucketingDimensionViewModel selected = null;
                var dimensions = SelectedDimensions;
                // Count() runs the lazy SelectedDimensions query in full; First() below runs it
                // again.
                if (dimensions.Count() == 1)
                {
                    selected = dimensions.First();
                }

                return selected;
            }
        }

        /// <summary>
        /// Bound together with SelectedDimension, so every place that changes selection raises
        /// both.
        /// </summary>
        public bool HasSelectedDimension => SelectedDimension != null;

        public RelayCommand AddAgingBucketingDimensionCommand { get; private set; }

        public RelayCommand AddMonthlyBucketingDimensionCommand { get; private set; }

        public RelayCommand AddWeeklyBucketingDimensionCommand { get; private set; }

        public RelayCommand AddDailyBucketsDimensionCommand { get; private set; }

        public RelayCommand Add7DailyBucketsDimensionCommand { get; private set; }

        public RelayCommand Add14DailyBucketsDimensionCommand { get; private set; }

        public RelayCommand Add30DailyBucketsDimensionCommand { get; private set; }

        public RelayCommand Add365DailyBucketsDimensionCommand { get; private set; }

        public RelayCommand AddCustomDateBucketingDimensionCommand { get; private set; }

        public RelayCommand RemoveDimensionCommand { get; private set; }

        public RelayCommand MoveDimensionsUpCommand { get; private set; }

        public RelayCommand MoveDimensionsDownCommand { get; private set; }

        public RelayCommand CutCommand { get; private set; }

        public RelayCommand CopyCommand { get; private set; }

        public RelayCommand PasteCommand { get; private set; }

        public RelayCommand ViewLibraryCommand { get; private set; }

        /// <summary>
        /// Commands are created here, before any report is set, so handlers that touch the report
        /// or change tracker expect SetReport to have run by the time they fire.
        /// </summary>
        public BucketingViewModel()
        {
            // Every command gets the Unsecured claim type from this map, so none of them asks for
            // any special claim.
            var securedPolicyToClaimTypeMap = new ClaimTypes();
            string claimType = securedPolicyToClaimTypeMap.Unsecured;

		    AddAgingBucketingDimensionCommand = new RelayCommand("Add Aging Buckets", claimType, p => AddAgingDateBucketingDimension());
            AddMonthlyBucketingDimensionCommand = new RelayCommand("Add Monthly Date Buckets", claimType, p => AddMonthlyDateBucketingDimension());
            AddWeeklyBucketingDimensionCommand = new RelayCommand("Add Weekly Date Buckets", claimType, p => AddWeeklyDateBucketingDimension());
            AddDailyBucketsDimensionCommand = new RelayCommand("Add Daily Buckets", claimType, p => AddDailyDateBucketingDimension());
            AddCustomDateBucketingDimensionCommand = new RelayCommand("Add Custom Date Buckets", claimType, p => AddDateBucketingDimension());

            // The parameter is the view model to remove; the command can run only when one is
            // passed.
            RemoveDimensionCommand = new RelayCommand("Remove Dimension", claimType, p => RemoveDimension(p), p => p != null);
            MoveDimensionsUpCommand = new RelayCommand("Move Dimensions Up", claimType, p => MoveDimensionUp(), p => CanMoveDimensionsUp());
            MoveDimensionsDownCommand = new RelayCommand("Move Dimensions Up", claimType, p => MoveDimensionDown(), p => CanMoveDimensionsDown());

            CutCommand = new RelayCommand("Cut", claimType, p => Cut(), p => CanCut());
            CopyCommand = new RelayCommand("Copy", claimType, p => Copy(), p => CanCopy());
            PasteCommand = new RelayCommand("Paste", claimType, p => Paste(), p => CanPaste());

            ViewLibraryCommand = new RelayCommand("View Library", claimType, p => ViewLibrary());

            // Binds the three clipboard commands to this view model, so the standard cut, copy and
            // paste actions reach Cut, Copy and Paste.
            ClipboardHelper.RegisterCommandBindings(this, CutCommand, CopyCommand, PasteCommand);

            // Get the advanced features enabled
            AdvancedFeaturesEnabled = IocContainer.Instance.Get<IAppSettings>().Get("AdvancedFeaturesEnabled", false);
        }

        /// <summary>
        /// Precondition: report is not null. Each plugin dimension is cloned before wrapping, and
        /// the report's list is only replaced later in Save through UpdateBucketingDimensions.
        /// </summary>
        public void SetReport(OlapReport report)
        {
            Contract.RequiresNotNull(report, nameof(report));

            this.report = report;

            var bucketingPlugin = report.PluginManager.GetIfExists<BucketingPlugin>();
            // A report without a bucketing plugin leaves the list empty, but the change tracker
            // below is still created so Save can run.
            if (bucketingPlugin != null)
            {
                foreach (var dimension in bucketingPlugin.Dimensions)
                {
                    var dimensionViewModel = CreateViewModel((BucketingDimension) dimension.Clone());
                    AddViewModel(dimensionViewModel);
                }

                if (Dimensions.Any())
                {
                    // Selects the first loaded dimension so the editor opens with one dimension
                    // showing.
                    Dimensions.First().IsSelected = true;
                }
            }

            // The tracker is built after the view models are added so that TrackChanges records
            // the loaded set as the starting state.
            this.libraryChangeTracker = new LibraryChangeTracker(report);
            this.libraryChangeTracker.TrackChanges(this.Dimensions.OfType<ILibraryObjectViewModel>());
        }

        /// <summary>
        /// Gathers each dimension's own messages and then adds one list-wide check for clashing
        /// names.
        /// </summary>
        public IEnumerable<Core.Validation.ValidationMessage> Validate()
        {
            var messages = new List<Core.Validation.ValidationMessage>();

            foreach (BucketingDimensionViewModel dimension in Dimensions)
            {
                messages.AddRange(dimension.Validate());
            }

            // Names are compared ignoring case and blank names are skipped; for example "Aging"
            // and "aging" give the error, while two empty names do not.
            if (Dimensions.Select(d => d.Name).Where(s => !String.IsNullOrWhiteSpace(s)).FindDuplicates(StringComparison.OrdinalIgnoreCase).Any())
            {
                messages.Add(new Core.Validation.ValidationMessage { Level = Core.Validation.ValidationLevel.Error, Message = "Some bucketing dimensions have the same name." });
            }

            return messages;
        }

        /// <summary>
        /// Library changes are handled first; if any fail, no dimension is saved, the report is
        /// left as it was and false is returned.
        /// </summary>
        public bool Save()
        {
            bool savedSuccessfully = true;

            IEnumerable<LibrarySaveFailure> librarySaveFailures = this.libraryChangeTracker.HandleChanges(Dimensions.OfType<ILibraryObjectViewModel>(), this.MessagePanelViewModel, Core.Library.LibraryObjectProvider.ClientReport);

            if (librarySaveFailures.Any())
            {
                // All failure texts are joined one per line into a single warning, skipping blank
                // ones.
                var errorMessage = librarySaveFailures.Select(ex => ex.Error).JoinNonNullOrWhitespace(Environment.NewLine);
                this.MessagePanelViewModel.SetWarning(errorMessage);
                savedSuccessfully = false;
            }
            else
            {
                // Each view model saves its own state before the whole list is handed to the
                // report in the current collection order.
                Dimensions.ForEach(d => d.Save());
                report.UpdateBucketingDimensions(Dimensions.Select(d => d.Dimension), true);
            }

            return savedSuccessfully;
        }

        /// <summary>
        /// Also called by Cut once for each selected dimension; each call runs through
        /// ExecuteSafely, which clears the message panel first.
        /// </summary>
        void RemoveDimension(object parameter)
        {
            ExecuteSafely(
                () =>
                {
                    var dimensionToRemove = (BucketingDimensionViewModel)parameter;
                    Dimensions.Remove(dimensionToRemove);
                    // Unsubscribes the handler that CreateViewModel attached, so a removed
                    // dimension no longer raises selection events here.
                    dimensionToRemove.PropertyChanged -= OnDimensionPropertyChanged;

                    if (Dimensions.Any())
                    {
                        // After a removal the first remaining dimension is always selected, so the
                        // editor keeps a selection while the list is not empty.
                        Dimensions.First().IsSelected = true;
                    }

                    RaisePropertyChanged(() => SelectedDimension);
                    RaisePropertyChanged(() => HasSelectedDimension);
                });
        }

        /// <summary>
        /// Builds 52 seven-day buckets named Week01 to Week52 with the same two-digit numbers in
        /// their captions, and a fixed start date on the Monday that begins the first full week of
        /// the current year.
        /// </summary>
        void AddWeeklyDateBucketingDimension()
        {
            ExecuteSafely(() =>
            {
                DateBucketingDimension dateSlice = new DateBucketingDimension { FirstAndLastBucketsAreFixedRanges = true };

                // A placeholder unique name is set first because the member unique names below are
                // built from it through CreateChildUniqueName.
                dateSlice.UniqueName = NameUtils.EnsureSquareBrackets("temp");

                // 52 buckets of 7 days cover 364 days, so the fixed first and last buckets take
                // what lies outside that span.
                for (int weekNumber = 1; weekNumber <= 52; weekNumber++)
                {
                    var newBucket = new DateBucketMember(dateSlice)
                    {
                        UniqueName = dateSlice.CreateChildUniqueName("Week" + weekNumber.ToString("D2")),
                        Caption = "Week " + weekNumber.ToString("D2"),
                        DaysInBucket = 7
                    };
                    dateSlice.AddMember(newBucket);
                }

                var viewModel = (DateBucketingDimensionViewModel)CreateViewModel(dateSlice);

                // If no related dimension is chosen, the new dimension is dropped and nothing is
                // added; SetDimensionNameAndCaption reads RelatedDimension, so it can only run
                // after this succeeds.
                if (viewModel.SelectRelatedDimension())
            {
                SetDimensionNameAndCaption(viewModel, "Weekly Bucket");

                viewModel.StartDateMemberType = StartingDateMemberType.FixedDateMember;
                viewModel.StartingDate = GetMondayOfFirstFullWeekOfYear();
                // Fixes the start date for this preset, so selections cannot edit it.
                viewModel.FixedDateEditableInSelections = false;

                AddViewModel(viewModel);
                ClearSelectedDimensions();
                viewModel.IsSelected = true;
            }
            });
        }

        /// <summary>
        /// Returns day i of January in the current year, where i is the first day that
        /// GetWeekOfYear places in week 1 under the FirstFullWeek rule with weeks starting on
        /// Monday.
        /// </summary>
        DateTime GetMondayOfFirstFullWeekOfYear()
        {
            int i = 1;
            int weekOfYear = 52;

            // Days before the first Monday count as week 52 or 53 of the year before. If 1 January
            // falls on a Wednesday, days 1 to 5 report a week above 1, i climbs to 6, day 6 (a
            // Monday) reports week 1 and the loop stops with i at 6.
            while (i <= 8 && weekOfYear > 1)
            {
                var dateToCheck = new DateTime(DateTime.Now.Year, 1, i);
                weekOfYear = CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(dateToCheck, CalendarWeekRule.FirstFullWeek, DayOfWeek.Monday);

                // i only grows while the week is above 1, so when the loop ends i still names the
                // day that reported week 1; a Monday always falls within the first seven days, so
                // the limit of 8 is not reached.
                if (weekOfYear > 1)
                {
                    i++;
                }
            }

            return new DateTime(DateTime.Now.Year, 1, i);
        }

        /// <summary>
        /// Builds twelve month buckets starting on 1 January of the current year, with day counts
        /// that follow the current year's length.
        /// </summary>
        void AddMonthlyDateBucketingDimension()
        {
            ExecuteSafely(() =>
            {
                DateBucketingDimension dateSlice = new DateBucketingDimension { FirstAndLastBucketsAreFixedRanges = true };
                dateSlice.UniqueName = NameUtils.EnsureSquareBrackets("temp");

                string[] months = { "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };
                int[] daysInMonth = { 31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };

                // In a leap year February becomes 29 days, so the twelve buckets add up to 366
                // days instead of 365.
                if (DateTime.IsLeapYear(DateTime.Now.Year))
                    daysInMonth[1] = 29;

                for (int monthNumber = 1; monthNumber <= 12; monthNumber++)
                {
                    // Member unique names and code values come from the month number 1 to 12,
                    // while the caption is the short month name taken at index monthNumber - 1.
                    var newBucket = new DateBucketMember(dateSlice)
                    {
                        UniqueName = dateSlice.CreateChildUniqueName(monthNumber),
                        CodeValue = new Variant(monthNumber),
                        Caption = months[monthNumber - 1],
                        DaysInBucket = daysInMonth[monthNumber - 1]
                    };

                    dateSlice.AddMember(newBucket);
                }

                var viewModel = (DateBucketingDimensionViewModel)CreateViewModel(dateSlice);

                if (viewModel.SelectRelatedDimension())
                {
                SetDimensionNameAndCaption(viewModel, "Monthly Bucket");

                viewModel.StartDateMemberType = StartingDateMemberType.FixedDateMember;
                viewModel.StartingDate = new DateTime(DateTime.Now.Year, 1, 1);
                viewModel.FixedDateEditableInSelections = false;

                AddViewModel(viewModel);
                ClearSelectedDimensions();
                viewModel.IsSelected = true;
            }
            });
        }

        /// <summary>
        /// Asks for a bucket count with a default of 30; a cancelled prompt does nothing, and input
        /// that is not a whole number from 1 to 2000 leaves a warning instead of a dimension.
        /// </summary>
        void AddDailyDateBucketingDimension()
        {
            PromptView promptView = IocContainer.Instance.Get<PromptView>();
            promptView.ViewModel.LabelText = "Number of Buckets:";
            promptView.ViewModel.TextValue = 30.ToString();

            var uiFactory = IocContainer.Instance.Get<UIFactory>();
            bool ok = uiFactory.ShowModalView(promptView, "How Many Buckets?");

            if (ok)
            {
                if (int.TryParse(promptView.ViewModel.TextValue, out int value))
                {
                    // The upper limit of 2000 caps how many members the overload below creates in
                    // its loop.
                    if (value > 0 && value <= 2000)
                    {
                        AddDailyDateBucketingDimension(value);
                    }
                    else
                    {
                        this.MessagePanelViewModel.SetWarning($"'{promptView.ViewModel.TextValue}' is not a valid number.  The value must be between 1 and 2000.");
                    }
                }
                else
                {
                    this.MessagePanelViewModel.SetWarning($"'{promptView.ViewModel.TextValue}' is not a valid number.  The value must be between 1 and 2000.");
                }
            }
        }

        /// <summary>
        /// Builds numberOfBuckets one-day buckets named Day001, Day002 and so on, with captions
        /// "Day 1", "Day 2" and so on.
        /// </summary>
        void AddDailyDateBucketingDimension(int numberOfBuckets)
        {
            ExecuteSafely(() =>
            {
                // The check runs inside ExecuteSafely, so a count below one shows as an error in
                // the message panel instead of escaping.
                Contract.Requires<ArgumentException>(numberOfBuckets > 0, "There must be at least one bucket");

                DateBucketingDimension dateSlice = new DateBucketingDimension() { FirstAndLastBucketsAreFixedRanges = true };
                dateSlice.UniqueName = NameUtils.EnsureSquareBrackets("temp");

                for (int dayNumber = 1; dayNumber <= numberOfBuckets; dayNumber++)
                {
                    var newBucket = new DateBucketMember(dateSlice)
                    {
                        UniqueName = dateSlice.CreateChildUniqueName($"Day{dayNumber:D3}"),
                        Caption = $"Day {dayNumber}",
                        DaysInBucket = 1
                    };

                    dateSlice.AddMember(newBucket);
                }

                var createdDimension = (DateBucketingDimensionViewModel)CreateViewModel(dateSlice);

                if (createdDimension.SelectRelatedDimension())
                {
                    SetDimensionNameAndCaption(createdDimension, "Daily Bucket");
                    // The start date type is set to a fixed date, but unlike the weekly and
                    // monthly presets no StartingDate is assigned here.
                    createdDimension.StartDateMemberType = StartingDateMemberType.FixedDateMember;
                    AddViewModel(createdDimension);
                    ClearSelectedDimensions();
                    createdDimension.IsSelected = true;
                }
            });
        }

        /// <summary>
        /// Creates an empty date bucketing dimension with no preset members and starts it at the
        /// today member; its name and caption are not set here.
        /// </summary>
        void AddDateBucketingDimension()
        {
            ExecuteSafely(() =>
            {
                var viewModel = (DateBucketingDimensionViewModel)CreateViewModel(new DateBucketingDimension());

                if (viewModel.SelectRelatedDimension())
                {
                    viewModel.StartDateMemberType = StartingDateMemberType.TodayMember;

                    this.AddViewModel(viewModel);
                    this.ClearSelectedDimensions();
                    viewModel.IsSelected = true;
                }
            });
        }

        /// <summary>
        /// Builds an aging layout of eight members in this order: Future, six 30-day ranges from 1
        /// to 180 days, and an open-ended "&gt; 180 Days" member that has no DaysInBucket.
        /// </summary>
        void AddAgingDateBucketingDimension()
        {
            ExecuteSafely(() =>
            {
                var dateSlice = new AgingDateBucketingDimension();

                dateSlice.UniqueName = NameUtils.EnsureSquareBrackets("temp");

                var futureBucket = new AgingDateBucketMember(dateSlice)
                {
                    UniqueName = dateSlice.CreateChildUniqueName("Future"),
                    Caption = "Future"
                };

                var range1to30 = new AgingDateBucketMember(dateSlice)
                {
                    UniqueName = dateSlice.CreateChildUniqueName("1to30"),
                    Caption = "1 to 30 Days",
                    DaysInBucket = 30
                };

                var range31to60 = new AgingDateBucketMember(dateSlice)
                {
                    UniqueName = dateSlice.CreateChildUniqueName("31to60"),
                    Caption = "31 to 60 Days",
                    DaysInBucket = 30
                };

                var range61to90 = new AgingDateBucketMember(dateSlice)
                {
                    UniqueName = dateSlice.CreateChildUniqueName("61to90"),
                    Caption = "61 to 90 Days",
                    DaysInBucket = 30
                };

                var range91to120 = new AgingDateBucketMember(dateSlice)
                {
                    UniqueName = dateSlice.CreateChildUniqueName("91to120"),
                    Caption = "91 to 120 Days",
                    DaysInBucket = 30
                };

                var range121to150 = new AgingDateBucketMember(dateSlice)
                {
                    UniqueName = dateSlice.CreateChildUniqueName("121to150"),
                    Caption = "121 to 150 Days",
                    DaysInBucket = 30
                };

                var range151to180 = new AgingDateBucketMember(dateSlice)
                {
                    UniqueName = dateSlice.CreateChildUniqueName("151to180"),
                    Caption = "151 to 180 Days",
                    DaysInBucket = 30
                };

                var rangeGt180 = new AgingDateBucketMember(dateSlice)
                {
                    UniqueName = dateSlice.CreateChildUniqueName("GT180"),
                    Caption = "> 180 Days"
                };

                // Members are added in the order they should appear, from Future to the oldest
                // range, rather than the order they were created in.
                dateSlice.AddMember(futureBucket);
                dateSlice.AddMember(range1to30);
                dateSlice.AddMember(range31to60);
                dateSlice.AddMember(range61to90);
                dateSlice.AddMember(range91to120);
                dateSlice.AddMember(range121to150);
                dateSlice.AddMember(range151to180);
                dateSlice.AddMember(rangeGt180);

                // The aging view model type is certain here because CreateViewModel tests for
                // AgingDateBucketingDimension before the plain date type.
                var createdDimension = (AgingDateBucketingDimensionViewModel)CreateViewModel(dateSlice);
                
                if (createdDimension.SelectRelatedDimension())
            {
                SetDimensionNameAndCaption(createdDimension, "Aging Bucket");
                createdDimension.StartDateMemberType = StartingDateMemberType.TodayMember;

                // AddViewModel clears every other selection, so this dimension ends up as the only
                // selected one.
                AddViewModel(createdDimension);
                createdDimension.IsSelected = true;
            }

                // CalculateRanges runs on the dimension after the members are in place, whether or
                // not the view model was added.
                dateSlice.CalculateRanges();
            });
        }

        /// <summary>
        /// The caption joins the related dimension's caption and the suffix, drops leading spaces
        /// so an empty caption gives just the suffix, and turns the result into title case with
        /// Humanizer.
        /// </summary>
        void SetDimensionNameAndCaption(CommonDateBucketingDimensionViewModel viewModel, string captionSuffix)
        {
            var name = NameUtils.ToName(viewModel.RelatedDimension.Dimension.UniqueName);
            var caption = viewModel.RelatedDimension.Dimension.Caption;

            // A null or blank name from ToName becomes empty, so the generated name is then based
            // on the suffix alone.
            if (string.IsNullOrWhiteSpace(name))
            {
                name = string.Empty;
            }

            viewModel.Caption = (caption + " " + captionSuffix).TrimStart().Humanize(LetterCasing.Title);
            // The name is the related dimension's name followed by the suffix without invalid
            // characters, made distinct from the names already in Dimensions.
            viewModel.Name = Core.Extensions.StringExtensions.GenerateAutoNumberedName(name + NameUtils.RemoveInvalidCharacters(captionSuffix), Dimensions.Select(d => d.Name));
        }

        /// <summary>
        /// Wraps a model in the matching view model, passes on the advanced features flag and
        /// subscribes to its property changes; a type other than the two handled here throws
        /// NotImplementedException.
        /// </summary>
        BucketingDimensionViewModel CreateViewModel(BucketingDimension bucketingDimension)
        {
            BucketingDimensionViewModel viewModel = null;

            var agingDateSlice = bucketingDimension as AgingDateBucketingDimension;
            // The aging type is tested first, so an object that is both an aging and a date
            // bucketing dimension gets the aging view model.
            if (agingDateSlice != null)
            {
                viewModel = new AgingDateBucketingDimensionViewModel(agingDateSlice, this.report);
            }
            else
            {
                var dateSlice = bucketingDimension as DateBucketingDimension;
                if (dateSlice != null)
                {
                    viewModel = new DateBucketingDimensionViewModel(dateSlice, this.report);
                }
            }

            if (viewModel == null)
            {
                throw new NotImplementedException("Unknown type: " + bucketingDimension.GetType().FullName + ".");
            }

            viewModel.AdvancedFeaturesEnabled = AdvancedFeaturesEnabled;
            // RemoveDimension unsubscribes this handler when the view model leaves the list.
            viewModel.PropertyChanged += OnDimensionPropertyChanged;

            return viewModel;
        }

        /// <summary>
        /// Deselects every existing dimension before adding, so a newly added view model does not
        /// join an old multi-selection; a null argument is ignored.
        /// </summary>
        void AddViewModel(BucketingDimensionViewModel viewModel)
        {
            if (viewModel != null)
            {
                Dimensions.ForEach(d => d.IsSelected = false);
                Dimensions.Add(viewModel);

                RaisePropertyChanged(() => SelectedDimensions);
                RaisePropertyChanged(() => SelectedDimension);
                RaisePropertyChanged(() => HasSelectedDimension);
            }
        }

        /// <summary>
        /// Only changes to IsSelected matter here; the three selection properties are raised again
        /// so bound controls follow clicks in the list.
        /// </summary>
        void OnDimensionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var dimensionViewModel = (BucketingDimensionViewModel)sender;

            if (e.PropertyName == "IsSelected")
            {
                RaisePropertyChanged(() => SelectedDimensions);
                RaisePropertyChanged(() => SelectedDimension);
                RaisePropertyChanged(() => HasSelectedDimension);
            }
        }

        /// <summary>
        /// Runs without clearing messages because command availability can be checked at any time
        /// and would otherwise wipe a warning the user has not read; on an exception the result
        /// stays false.
        /// </summary>
        bool CanMoveDimensionsUp()
        {
            bool result = false;
            ExecuteSafely(() =>
            {
                result = Core.Extensions.ListOrderingExtensions.CanMoveUp(Dimensions, SelectedDimensions);
            }, clearMessages: false);

            return result;
        }

        void MoveDimensionUp()
        {
            ExecuteSafely(() =>
            {
                // Moves the whole current selection one place up in the collection; the order set
                // here is the order Save sends to the report.
                CollectionMoveExtensions.MoveUp(this.Dimensions, SelectedDimensions);
            });
        }
        
        void MoveDimensionDown()
        {
            ExecuteSafely(() =>
            {
                CollectionMoveExtensions.MoveDown(Dimensions, SelectedDimensions);
            });
        }

        /// <summary>
        /// Like CanMoveDimensionsUp, keeps the message panel and gives false if the check throws.
        /// </summary>
        bool CanMoveDimensionsDown()
        {
            bool result = false;
            ExecuteSafely(() =>
            {
                result = Core.Extensions.ListOrderingExtensions.CanMoveDown(Dimensions, SelectedDimensions);
            }, clearMessages: false);

            return result;
        }

        /// <summary>
        /// Opens the library view for this editor, passing the live Dimensions collection, the
        /// shared change tracker and callbacks that create view models and change the selection.
        /// </summary>
        void ViewLibrary()
        {
            ExecuteSafely(() =>
            {
                var libraryProvider = Core.Library.LibraryObjectProvider.ClientReport;
                // Runs when the library view asks for it, so it reflects the list at that moment;
                // dimensions with a blank name are left out.
                Func<IEnumerable<AvailableLibraryObjectViewModel>> getAvailableObjectsFunc = () =>
                {
                    var availableViewModels = new List<AvailableLibraryObjectViewModel>();
                    foreach (var dimensionViewModel in Dimensions.Where(e => !String.IsNullOrWhiteSpace(e.Name)))
                    {
                        var availableObject = new AvailableLibraryObject(dimensionViewModel.LibraryObject, libraryProvider);
                        var availableobjectViewModel = new AvailableLibraryObjectViewModel(availableObject, dimensionViewModel.IsSubscribedFromLibrary)
                        {
                            IsSubscribed = dimensionViewModel.IsSubscribedFromLibrary
                        };

                        availableViewModels.Add(availableobjectViewModel);
                    }

                    return availableViewModels.AsEnumerable();
                };

                var args = new LibraryView.SubsystemLibraryArgs<BucketingDimension, BucketingDimensionViewModel>
                {
                    Collection = this.Dimensions,
                    LibraryObjectProvider = libraryProvider,
                    Report = this.report,
                    LibraryChangeTracker = this.libraryChangeTracker,
                    GetAvailableObjectsFunc = getAvailableObjectsFunc,
                    CreateViewModelFunc = lo => CreateViewModel((BucketingDimension)((ICloneable)lo).Clone()),
                    SelectedObjectFunc = () => this.SelectedDimension,
                    SetSelectedObjectAction = vm =>
                        {
                            // Leaves exactly one dimension selected: the one the library view
                            // chose.
                            Dimensions.ForEach(d => d.IsSelected = false);
                            vm.IsSelected = true;
                            RaisePropertyChanged(() => SelectedDimensions);
                            RaisePropertyChanged(() => SelectedDimension);
                            RaisePropertyChanged(() => HasSelectedDimension);
                        }
                };

                LibraryView.ViewLibraryForSubsystem(args);
            });
        }

        /// <summary>
        /// Availability depends only on selection; CanCopy uses the same rule.
        /// </summary>
        bool CanCut()
        {
            return SelectedDimensions.Any();
        }

        void Cut()
        {
            ExecuteSafely(() =>
            {
                if (CanCut())
                {
                    // Copies the selected models to the clipboard first, then removes them one at
                    // a time.
                    var selectedDimensionViewModels = SelectedDimensions;

                    ClipboardHelper.CopyToClipboard(selectedDimensionViewModels.Select(d => d.Dimension), fcClipboardIdentifier);

                    // ToList takes a snapshot because SelectedDimensions is a lazy query, and
                    // RemoveDimension changes both the list and the selection (it selects the
                    // first remaining dimension) during the loop.
                    foreach (var dimensionViewModel in selectedDimensionViewModels.ToList())
                    {
                        this.RemoveDimension(dimensionViewModel);
                    }
                }
            });
        }

        bool CanCopy()
        {
            return SelectedDimensions.Any();
        }

        void Copy()
        {
            ExecuteSafely(() =>
            {
                if (CanCopy())
                {
                    // Only the models are placed on the clipboard; the view models and their
                    // selection state stay here.
                    ClipboardHelper.CopyToClipboard(SelectedDimensions.Select(d => d.Dimension), fcClipboardIdentifier);
                }
            });
        }

        bool CanPaste()
        {
            return ClipboardHelper.CanPaste(fcClipboardIdentifier);
        }

        /// <summary>
        /// Each pasted dimension first has its non-persistable state reset for this report and the
        /// current security info, then gets a name that does not clash and is added as a new view
        /// model; the first one pasted ends up selected.
        /// </summary>
        void Paste()
        {
            ExecuteSafely(() =>
            {
                if (CanPaste())
                {
                    var bucketingDimensions = ClipboardHelper.GetFromClipboard<BucketingDimension>(fcClipboardIdentifier);

                    if (bucketingDimensions.Any())
                    {
                        var errorList = new List<string>();

                        var securityInfo = IocContainer.Instance.Get<ISecurityInfo>();
                        var argumentsToOlapResetNonPersistables = new OlapResetNonPersistablesEventArgs(this.report, securityInfo);
                        // All dimensions are reset before any is renamed or added, so this step is
                        // complete before the second loop starts.
                        foreach (var dimension in bucketingDimensions)
                        {
                            dimension.ResetNonPersistables(argumentsToOlapResetNonPersistables);
                        }

                        BucketingDimensionViewModel firstCreatedViewModel = null;
                        this.ClearSelectedDimensions();
                        foreach (var dimension in bucketingDimensions)
                        {
                            var dimensionName = NameUtils.ToName(dimension.UniqueName);
                            // The existing names are read again on each pass, and each pasted
                            // dimension is added before the next is named, so two pasted
                            // dimensions with the same name also get distinct names.
                            var newDimensionName = Core.Extensions.StringExtensions.GenerateAutoNumberedName(dimensionName, Dimensions.Select(c => c.Name));
                            // The unique name is rebuilt from the generated name, so the pasted
                            // copy is not tied to the unique name of its source.
                            dimension.UniqueName = NameUtils.ToUniqueName(newDimensionName);

                            var viewModel = CreateViewModel(dimension);
                            AddViewModel(viewModel);

                            if (firstCreatedViewModel == null)
                            {
                                firstCreatedViewModel = viewModel;
                            }
                        }

                        if (firstCreatedViewModel != null)
                        {
                            // AddViewModel deselects all others on each add, so after this line
                            // only the first pasted dimension is selected.
                            firstCreatedViewModel.IsSelected = true;
                        }

                        if (errorList.Any())
                        {
                            MessagePanelViewModel.SetInfo(errorList.JoinNonNullOrWhitespace(Environment.NewLine), true);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Snapshots the selection before clearing it, because changing IsSelected changes the lazy
        /// SelectedDimensions query while it is being read.
        /// </summary>
        private void ClearSelectedDimensions()
        {
            foreach (BucketingDimensionViewModel dimensionViewModel in this.SelectedDimensions.ToList())
            {
                dimensionViewModel.IsSelected = false;
            }

            RaisePropertyChanged(() => SelectedDimensions);
            RaisePropertyChanged(() => SelectedDimension);
            RaisePropertyChanged(() => HasSelectedDimension);
        }

        private IEnumerable<BucketingDimensionViewModel> SelectedDimensions
        {
            get
            {
                // Not cached: the Where filter runs again each time the property is read, so
                // callers that change selection while looping take a ToList snapshot first.
                return this.Dimensions.Where(d => d.IsSelected).AsEnumerable();
            }
        }

        /// <summary>
        /// The message panel is cleared before every action, so a warning from an earlier action
        /// disappears once the next one runs; availability checks pass clearMessages false and
        /// leave it. Exceptions are logged and shown in the panel, not rethrown.
        /// </summary>
        void ExecuteSafely(Action action, bool clearMessages = true)
        {
            try
            {
                if (clearMessages)
                {
                    MessagePanelViewModel.Clear();
                }
                action();
            }
            catch (Exception ex)
            {
                // The logger is fetched from the container only when an error happens; the
                // exception is then also passed to the message panel so the user sees it.
                IocContainer.Instance.Get<ILogger<BucketingViewModel>>().LogError(ex, "An unexpected error occurred when editing buckets");
                MessagePanelViewModel.SetError(new[] { ex }, null);
            }
        }
    }
}
