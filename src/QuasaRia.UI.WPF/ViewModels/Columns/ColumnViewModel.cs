/*
 * Wraps one report column definition for the WPF column list, exposing its hidden flag, selection
 * state and several captions derived from the column's tuple. Captions draw on a tuple-keyed
 * member-caption dictionary loaded from the report's captions plugin at construction, which
 * RefreshCaption later merges updates into. A user caption overrides the tuple's default caption,
 * and BuildColumnHeading lets the user edit it in a modal view. Setters raise property
 * notifications so bound views update.
 */
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Reports.Olap.Captions;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.Core.Reports.Olap.Columns;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.Views.ColumnHeadings;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using QuasaRia.Core.Contracts;
using System.Windows;

namespace QuasaRia.UI.WPF.ViewModels.Columns
{
    [DebuggerDisplay("{" + nameof(GetType) + "().FullName,nq} {" + nameof(Caption) + "} {" + nameof(ColumnDefinition) + "}")]
    public class ColumnViewModel : QuasaRiaViewModel
    {
        private bool isSelected;
        private string caption;
        private OlapReport report;
        private string originalCaption;
        /// <summary>
        /// Keyed by tuple; also handed to the heading editor view and used by every caption
        /// property below.
        /// </summary>
        private Dictionary<OlapTuple, MemberCaption> memberCaptions;

        /// <summary>
        /// Null when the tuple is empty or its first element is not a Dimension, which also makes
        /// CanRemoveColumn false.
        /// </summary>
        public Dimension Dimension => this.Tuple.FirstOrDefault() as Dimension;

        public ColumnDefinition ColumnDefinition { get; private set; }

        public bool CanRemoveColumn => this.Dimension != null;

        public bool Hidden 
        {
            // The flag lives on the ColumnDefinition itself, so toggling it changes the definition
            // object directly.
            get => this.ColumnDefinition.Hidden;
            set 
            {
                if (this.Hidden != value)
                {
                    this.ColumnDefinition.Hidden = value;
                    this.RaisePropertyChanged(() => this.Hidden);
                }
            }
        }

        public string ColumnTitle
        {
            get
            {
                // Prefers a caption built from variable names; a null result falls back to the
                // default tuple caption.
                var result = CaptionsPlugin.CreateCaptionUsingVariableNames(this.ColumnDefinition.Tuple, this.memberCaptions);
                if (result == null)
                {
                    result = GetTupleCaption(this.ColumnDefinition);
                }
                return result;
            }
        }


        public string TupleCaption => GetTupleCaption(this.ColumnDefinition);

        public string ProcessedTupleCaption 
        {
            get 
            {
                // Runs the current effective Caption through the plugin's report-macro processing
                // with this report and tuple; null falls back to the default tuple caption.
                var result = CaptionsPlugin.ProcessReportMacro(this.Caption, this.report, this.ColumnDefinition.Tuple);
                if (result == null)
                {
                    result = GetTupleCaption(this.ColumnDefinition);
                }
                return result;
            }
        }
        public bool IsValueColumn => this.ColumnDefinition.ColumnType == ColumnType.Value;

        public bool IsWhitespaceColumn => this.Tuple.OfType<WhitespaceDimension>().Any();

        public OlapTuple Tuple => ColumnDefinition.Tuple;

        public string TupleElementUniqueNames => this.ColumnDefinition.Tuple.ElementUniqueNames;

        

        public string Caption
        {
            // A null stored caption means no custom caption, so the getter shows the tuple's
            // default caption instead.
            get => this.caption ?? this.TupleCaption;
            set
            {
                // Compares with the effective caption, so assigning the default text while no
                // custom caption is stored does nothing and leaves the field null.
                if (this.Caption != value)
                {
                    this.caption = value;
                    this.RaisePropertyChanged(() => this.Caption);
                    // Both of these read the caption field, so they are re-raised whenever it
                    // changes.
                    this.RaisePropertyChanged(() => this.HasCaptionChange);
                    this.RaisePropertyChanged(() => this.ProcessedTupleCaption);
                }
            }
        }

        public string OriginalCaption => this.originalCaption;

        /// <summary>
        /// Compares stored fields, not the effective Caption; setting the caption back to its
        /// original string makes this false again.
        /// </summary>
        public bool HasCaptionChange => this.caption != this.originalCaption;

        public bool IsSelected
        {
            get => this.isSelected;
            set
            {
                if (this.isSelected != value)
                {
                    this.isSelected = value;
                    this.RaisePropertyChanged(() => this.IsSelected);
                }
            }
        }

        public RelayCommand BuildHeadingCommand { get; private set; }
        

        public ColumnViewModel(ColumnDefinition columnDefinition, string caption, OlapReport report)
            : base ()
        {
            Contract.RequiresNotNull(columnDefinition, nameof(columnDefinition));
            Contract.RequiresNotNull(report, nameof(report));

            this.report = report;
            ClaimTypes claimTypes = new ClaimTypes();
            string commandGroup = claimTypes.Unsecured;

            // The command ignores its parameter and is placed in the unsecured claim group.
            this.BuildHeadingCommand = new RelayCommand("Set Column Caption",commandGroup, execute: o => this.BuildColumnHeading());
             
            this.ColumnDefinition = columnDefinition;
            this.caption = caption;
            this.originalCaption = caption;
            // Runs after the report field is set because the plugin reads captions from that
            // report.
            this.memberCaptions = CaptionsPlugin.GetMemberCaptionsFromPlugin(this.report);
            
        }

        public void RefreshCaption(Dictionary<OlapTuple, MemberCaption> memberCaptions)
        {
            // Adds new keys and overwrites existing ones; entries not in the argument are kept.
            foreach (var entry in memberCaptions)
            {
                this.memberCaptions[entry.Key] = entry.Value;
            }
            
            this.RaisePropertyChanged(() => Caption);
        }

        private void BuildColumnHeading()
        {
            using (new QuasaRiaWaitCursor())
            {
                var view = new ColumnHeadingView(this.report, this.ColumnDefinition, this.memberCaptions);
                // Seeds the editor with the effective caption, so a default caption appears when
                // none was customised.
                view.ViewModel.Expression = this.Caption;

                UIFactory uiFactory = IocContainer.Instance.Get<UIFactory>();

                // The nullable result is compared with true, so a closed or cancelled dialog
                // leaves the caption unchanged.
                if (uiFactory.ShowModalView(view, "Set Column Caption", view.ViewModel.Validate) == true)
                {
                    using (new QuasaRiaWaitCursor())
                    {
                        // The caption is assigned before Save, so property notifications fire
                        // before the editor's model is saved.
                        this.Caption = view.ViewModel.Expression;
                        view.ViewModel.Save();
                    }
                }
            }
        }

        string GetTupleCaption(ColumnDefinition columnDefinition)
        {
            // Default caption built from the tuple and the current member captions.
            return CaptionsPlugin.DefaultTupleCaption(columnDefinition.Tuple, this.memberCaptions);
        }
    }
}
