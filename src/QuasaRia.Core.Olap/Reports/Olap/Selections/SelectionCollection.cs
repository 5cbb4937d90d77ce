using QuasaRia.Core.Collections;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Dimensions.Connections;
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Connections;
using QuasaRia.Core.Olap.Elements.Members.Scoped.Ranges;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Reports.EventArgs;
using QuasaRia.Core.Olap.Reports.Plugins;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Olap.Selections.Variables;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.EventArgs;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Core.Serialization.Reports;
using QuasaRia.Core.Validation;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRia.Core.Reports.Olap.Selections
{

    /// <summary>
    /// A JSON.NET serializable class to hold a Dimension:Member mapping that will be used to select a sub-cube from an OLAP cube.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class SelectionCollection
    {
        /// <summary>
        /// A JSON.Net serializable member that holds the selections in order, no matter how they are changed.
        /// </summary>
        [JsonProperty]
        private UniqueList<ISelection> selectionsInOrder = new UniqueList<ISelection>();

        /// <summary>
        /// An object for thread synchronization around the selections.
        /// </summary>
        private readonly object selectionsInOrderSyncRoot = new object();

        /// <summary>
        /// Gets a value indicating whether or not <see cref="Variable.EditableInSelections"/> properties have been retroactively
        /// converted for members created before this property was introduced.
        /// </summary>
        [JsonProperty]
        private bool variablesEditableInSelectionsUpgraded;

        /// <summary>
        /// The olap report reference used to keep track of state like captions and variables.
        /// </summary>
        private OlapReport report;

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectionCollection"/> class.
        /// </summary>
        /// <param name="report">The report.</param>
        public SelectionCollection(OlapReport report)
        {
            // Initialize rejects a null report. The parameterless constructor leaves report unset
            // until Initialize is called after deserialization.
            this.Initialize(report);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectionCollection"/> class, for serialization.
        /// </summary>
        public SelectionCollection()
        { }

        /// <summary>
        /// Gets a collection of all of the selections in the selection collection.
        /// </summary>
        public IEnumerable<ISelection> Selections
        {
            // This returns a shallow copy of the stored list, taken under the lock. SelectionsInOrder
            // returns clones taken under the lock.
            get { return this.SelectionsInOrderShallowCopy(); }
        }

        /// <summary>
        /// Resets the selection collection to empty.
        /// </summary>
        public void ClearAllSelections()
        {
            // The list is emptied under the lock first, so any holder of the old instance also
            // sees it empty. Then a fresh list replaces the field.
            this.SelectionsInOrderSyncDo(sio => sio.Clear());
            this.selectionsInOrder = new UniqueList<ISelection>();
        }

        /// <summary>
        /// Removes the specified selection from this <see cref="SelectionCollection" />.
        /// </summary>
        /// <param name="selection">The selection to remove.</param>
        /// <returns>
        ///   <c>true</c> if <paramref name="selection" /> was successfully removed from this <see cref="SelectionCollection" />; otherwise, <c>false</c>.
        /// </returns>
        public bool RemoveSelection(ISelection selection)
        {
            Contract.RequiresNotNull(selection, "selection");
            bool returnValue = false;
            // The lookup and the removal take the lock separately, so the returned value reflects
            // whether a match was found at lookup time.
            ISelection existing = this.SelectionsInOrderSyncGet(sio => sio.FirstOrDefault(s => s.Equals(selection)));
            if (existing != null)
            {
                this.SelectionsInOrderSyncDo(sio => sio.Remove(existing));
                returnValue = true;
            }

            return returnValue;
        }

        /// <summary>
        /// Updates the order of the selections in a loaded report. Called from a background thread. All status updates should
        /// be coming from a report status update event.
        /// </summary>
        /// <param name="selections">The new selection order.</param>
        public void UpdateSelectionOrder(IEnumerable<ISelection> selections)
        {
            this.ClearAllSelections();
            // ClearAllSelections runs first, so the resulting order is exactly the order of
            // selections. No plugin or change event is triggered.
            selections.ForEach(s => this.DoSetSelection(s));
        }

        /// <summary>
        /// Determines whether this <see cref="SelectionCollection" /> contains a selection based on the <see cref="Dimension" />.
        /// </summary>
        /// <param name="dimension">The dimension.</param>
        /// <returns>
        ///   <c>true</c> if this <see cref="SelectionCollection" /> contains a selection based on <paramref name="dimension" />; otherwise, <c>false</c>.
        /// </returns>
        public bool HasSelection(Dimension dimension)
        {
            Contract.RequiresNotNull(dimension, "dimension");
            return this.SelectionsInOrderSyncGet(sio => sio.OfType<ISelectionHasSingleDimension>().FirstOrDefault(s => s.Dimension == dimension)) != null;
        }

        /// <summary>
        /// Returns the selection of the given dimension, or a default/non-selection for the dimension if unselected.
        /// </summary>
        /// <param name="dimension">The dimension to retrieve.</param>
        /// <returns>The selection of the given dimension or a default selection for the dimension.</returns>
        public ISelection GetSelection(Dimension dimension)
        {
            Contract.RequiresNotNull(dimension, "dimension");
            ISelection returnValue = this.SelectionsInOrderSyncGet(sio => sio.OfType<ISelectionHasSingleDimension>().FirstOrDefault(s => s.Dimension == dimension));
            if (returnValue == null)
            {
                returnValue = this.DefaultSelection(dimension);
            }

            return returnValue;
        }
        
        /// <summary>
        /// Sets the specified selection for its dimension(s).
        /// </summary>
        /// <param name="selection">The selection.</param>
        public void SetSelection(ISelection selection)
        {
            // The selection is stored before the event is raised, so handlers read the new state.
            this.DoSetSelection(selection);
            List<Dimension> changedDimensions = selection.Dimensions.ToList();
            RelatedMemberVariableSelection relatedVariableSelection = selection as RelatedMemberVariableSelection;
            if (relatedVariableSelection != null)
            {
                // A related member variable selection also reports its related dimension as
                // changed, because that dimension's values depend on the variable.
                var relatedDimension = (RelatedMemberDimension)relatedVariableSelection.Dimension;
                changedDimensions.Add(relatedDimension.RelatedDimension);
            }

            var args = new SelectionChangedEventArgs(changedDimensions) { ChangedSelection = selection };
            this.report.OnSelectionChanged(this, args);
        }

        /// <summary>
        /// Sets the selections.
        /// </summary>
        /// <param name="selections">The selections.</param>
        /// <param name="updatingAllSelections">A Value indicating whether or not <paramref name="selections"/> includes all
        /// selections of the report.</param>
        public void SetSelections(IEnumerable<ISelection> selections, bool updatingAllSelections = false)
        {
            // This snapshot is kept so that, when every selection is replaced, the old variable
            // selections can be compared against the new ones to find removals.
            List<ISelection> copy = this.SelectionsInOrderShallowCopy();
            // Clones are taken before anything changes, so PreviousSelections in the event shows
            // the state before this call, even if the live selections are later mutated.
            List<ISelection> previousSelectionsCopies = new List<ISelection>(copy.Select(s => (ISelection)s.Clone()));
            if (updatingAllSelections)
            {
                this.ClearAllSelections();
            }

            UniqueList<Dimension> changedDimensions = new UniqueList<Dimension>();
            foreach (ISelection selection in selections)
            {
                // Selections are added in the order given, so that order becomes the stored order.
                this.DoSetSelection(selection);
                changedDimensions.AddRange(selection.Dimensions);
            }

            if (updatingAllSelections)
            {
                // We may need to check for removals -- if any plugins may need to be updated 
                    // (e.g. VariablesPlugin) based on selection removals.
                IEnumerable<RelatedMemberVariableSelection> oldRelatedVariableSelections = copy.OfType<RelatedMemberVariableSelection>();
                IEnumerable<RelatedMemberVariableSelection> newRelatedVariableSelections = selections.OfType<RelatedMemberVariableSelection>();
                // Except relies on selection equality. Only related variable selections missing
                // from the new set notify the VariablesPlugin, and each one notifies it once.
                foreach (RelatedMemberVariableSelection oldRelatedVariableSelection in oldRelatedVariableSelections.Except(newRelatedVariableSelections))
                {
                    this.report.PluginManager.Get<VariablesPlugin>().OnSelectionRemoved(oldRelatedVariableSelection.Dimension);
                }

                IEnumerable<BucketingFixedDateVariableSelection> oldBucketingFixedDateVariableSelections = copy.OfType<BucketingFixedDateVariableSelection>();
                IEnumerable<BucketingFixedDateVariableSelection> newBucketingFixedDateVariableSelections = selections.OfType<BucketingFixedDateVariableSelection>();
                // The same removal check as above, for bucketing fixed-date selections, so the
                // BucketingPlugin can react to each dropped dimension.
                foreach (BucketingFixedDateVariableSelection oldBucketingFixedDateVariableSelection in oldBucketingFixedDateVariableSelections.Except(newBucketingFixedDateVariableSelections))
                {
                    this.report.PluginManager.Get<BucketingPlugin>().OnSelectionRemoved((BucketingFixedDateVariableDimension)oldBucketingFixedDateVariableSelection.Dimension);
                }
            }

            // One event is raised for the whole batch, after all selections and plugin removals
            // are applied. Listeners never see a half-updated set.
            this.report.OnSelectionChanged(this, new SelectionChangedEventArgs(changedDimensions) { PreviousSelections = previousSelectionsCopies });
        }

        /// <summary>
        /// Returns the default selection for the specified dimension, used for selections that have not been explicitly
        /// set but are created in drilldowns.
        /// </summary>
        /// <param name="dimension">The dimension</param>
        /// <returns>The default selection for the specified dimension.</returns>
        public Selection DefaultSelection(Dimension dimension)
        {
            // Variable dimensions get their own selection types. The order of these checks matters
            // only if a dimension could match more than one type.
            var asOfDimension = dimension as AsOfDateVariableDimension;
            if (asOfDimension != null)
            {
                return new AsOfDateVariableSelection(asOfDimension);
            }

            RelatedMemberDimension relatedDimension = dimension as RelatedMemberDimension;
            if (relatedDimension != null)
            {
                return new RelatedMemberVariableSelection(relatedDimension);
            }

            var bucketingFixedDateDimension = dimension as BucketingFixedDateVariableDimension;
            if (bucketingFixedDateDimension != null)
            {
                return new BucketingFixedDateVariableSelection(bucketingFixedDateDimension);
            }

            // Change validation is turned off for measures, calculated dimensions and
            // DateTime-typed dimensions. It is on for every other plain dimension.
            bool validateOnChange = !(dimension is MeasuresAttributeDimension) && 
                !(dimension is CalculatedDimension) && 
                dimension.DataSourceDataType != typeof(DateTime);

            return new SingleDimensionSelection(dimension)
            {
                ValidateOnChange = validateOnChange
            };
        }

        /// <summary>
        /// Gets the measures selection shallow copy.
        /// </summary>
        /// <returns>The measures selection.</returns>
        public SingleDimensionSelection MeasuresSelection()
        {
            // This returns null when no measures selection exists. Otherwise it returns a clone,
            // made while the lock is held.
            return (SingleDimensionSelection)this.SelectionsInOrderSyncGet(sio => (ISelection)SelectionHelpers.MeasuresSelection(sio)?.Clone());
        }

        /// <summary>
        /// Gets the connection selection shallow copy.
        /// </summary>
        /// <returns>The connection selection.</returns>
        public SingleDimensionSelection ConnectionSelection()
        {
            // Every report is expected to have a connection selection. If it is missing, this
            // throws rather than returning null.
            SingleDimensionSelection returnValue = (SingleDimensionSelection)this.SelectionsInOrderSyncGet(sio => SelectionHelpers.ConnectionSelection(sio));
            if (returnValue == null)
            {
                throw new InvalidOperationException("The connection selection has been removed from the report.  It is expected that every report will have a connection selection.");
            }

            // The clone is returned so callers cannot mutate the stored selection.
            return (SingleDimensionSelection)returnValue.Clone();
        }

        /// <summary>
        /// This should be set after converting from the upgrade format where the default member is not actually selected.
        /// Sets the default member for each dimension that has not been explicitly set.
        /// </summary>
        /// <param name="dims">The dimension set to check for default members for.</param>
        public void SetDefaultSelections(IEnumerable<Dimension> dims)
        {
            // ToDictionary throws ArgumentException if two single-dimension selections share a
            // dimension. Only SingleDimensionSelection counts as existing here.
            Dictionary<Dimension, SingleDimensionSelection> existing = this.SelectionsInOrderShallowCopy().OfType<SingleDimensionSelection>().ToDictionary(d => d.Dimension);
            foreach (Dimension dim in dims)
            {
                // Only dimensions without an explicit selection get a default. Existing selections
                // are left untouched.
                if (!existing.ContainsKey(dim))
                {
                    Selection selection = this.DefaultSelection(dim);
                    this.DoSetSelection(selection);
                }
            }
        }
        
        /// <summary>
        /// Creates a copy of the selections in the order that they were made.
        /// </summary>
        /// <returns>A copy of the selections in the order that they were made.</returns>
        public IEnumerable<ISelection> SelectionsInOrder()
        {
            // The clones are made while the lock is held, giving a consistent, independent
            // snapshot.
            var result = new List<ISelection>();
            this.SelectionsInOrderSyncDo(sio => sio.ForEach(s => result.Add((ISelection)s.Clone())));
            return result;
        }

        /// <summary>
        /// Returns a copy of the dimensions for all selections.
        /// </summary>
        /// <returns>The dimensions of all selections.</returns>
        public IEnumerable<Dimension> SelectionDimensions()
        {
            // Dimensions shared by several selections appear only once, in first-seen order.
            var result = new UniqueList<Dimension>();
            this.SelectionsInOrderSyncDo(sio => sio.ForEach(s => result.AddRange(s.Dimensions)));
            return result;
        }

        /// <summary>
        /// JsonConstructor to set reference fields that are not serialized.
        /// </summary>
        /// <param name="olapReport">The olap report.</param>
        public void Initialize(OlapReport olapReport)
        {
            Contract.RequiresNotNull(olapReport, "olapReport");
            this.report = olapReport;
        }

        /// <summary>
        /// This is called when the report is reset and all non-persistables need to be reset.  This can happen a number of
        /// reasons but a common one is when the active connection changes, in which case we need to reset the connection
        /// dimension member to the new connection selected.
        /// </summary>
        /// <param name="args">The OLAP reset non-persistables event arguments.</param>
        public void ResetConnectionSelectionNonPersistables(ResetNonPersistablesEventArgs args)
        {
            OlapResetNonPersistablesEventArgs olapArgs = (OlapResetNonPersistablesEventArgs)args;
            OlapReport report = olapArgs.Report;
            // The report reference is refreshed from the event, since the reset may come from a
            // different report instance.
            this.Initialize(report);

            // The connection dimension is cloned so the selection does not share the report's
            // instance.
            var newConnDim = (ConnectionDimension)report.ConnectionDimension.Clone();
            SingleDimensionSelection connSelection = (SingleDimensionSelection)this.SelectionsInOrderSyncGet(sio => SelectionHelpers.ConnectionSelection(sio));
            connSelection.Dimension = newConnDim;
            // ToList snapshots the members, because members that fail to reset are removed from
            // the selection inside the loop.
            foreach (ConnectionMember oldSelectedConnMember in connSelection.SelectedMembers.OfType<ConnectionMember>().ToList())
            {
                if (!oldSelectedConnMember.ResetNonPersistables(args))
                {
                    connSelection.Remove(oldSelectedConnMember);
                }
            }
        }

        /// <summary>
        /// This is called when the report is reset and all non-persistables need to be reset.  This can happen a number of
        /// reasons but a common one is when the active connection changes, in which case all actual source and target columns
        /// need to be updated/reloaded/removed due to potentially different schemas.
        /// </summary>
        /// <param name="args">The OLAP reset non-persistables event arguments.</param>
        /// <returns>True.</returns>
        public bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
        {
            OlapResetNonPersistablesEventArgs olapArgs = (OlapResetNonPersistablesEventArgs)args;
            OlapReport report = olapArgs.Report;
            // A shallow copy lets selections be removed from the live list during the loop without
            // breaking enumeration.
            List<ISelection> selections = this.SelectionsInOrderShallowCopy();
            SingleDimensionSelection connSelection = SelectionHelpers.ConnectionSelection(selections);

            // Captions are applied only when the CaptionsPlugin exists. A null caption leaves the
            // element's current caption in place.
            var captionsPlugin = args.Report.PluginManager.GetIfExists<CaptionsPlugin>();
            if (captionsPlugin != null)
            {
                IEnumerable<OlapElement> allElements = connSelection.SelectedMembers.Union(new OlapElement[] { connSelection.Dimension });
                foreach (OlapElement element in allElements)
                {
                    string caption = captionsPlugin.GetElementCaption(element);
                    if (caption != null)
                    {
                        element.SetCaptionOverride(caption);
                    }
                }
            }

            string unableToLoadMessage = "Unable to load selection {0}, it will be removed.";
            // The connection selection is excluded here. Its reset is done by
            // ResetConnectionSelectionNonPersistables.
            foreach (ISelection selection in selections.Except(new[] { connSelection }))
            {
                // Dimension names are captured before the reset, because the reset may alter the
                // selection's dimensions.
                string commaSeparatedDimensionNames = selection.Dimensions.Select(d => d.Name).JoinNonNullOrWhitespace(", ");
                bool result = selection.ResetNonPersistables(olapArgs);
                // A selection that cannot reset is dropped with a warning instead of failing the
                // whole reload.
                if (!result)
                {
                    args.AddValidationMessage(string.Format(unableToLoadMessage, commaSeparatedDimensionNames), ValidationLevel.Warning);
                    this.SelectionsInOrderSyncDo(sio => sio.Remove(selection));
                }
            }

            // This runs after the failed selections are removed, so the default variable
            // selections it adds are not checked in this pass.
            this.UpgradeVariableSelections();
            // This always returns true. Individual failures are reported only through validation
            // messages.
            return true;
        }

        /// <summary>
        /// Updates overridden captions for all <see cref="Member"/> objects included in all <see cref="ISelection"/>
        /// selections in this collection.
        /// </summary>
        /// <param name="sender">The object that is raising the event.</param>
        /// <param name="args">The custom event arguments.</param>
        public void OnCaptionsChanged(object sender, CaptionsChangedEventArgs args)
        {
            // A snapshot is used so caption updates do not hold the lock while calling into the
            // selections.
            List<ISelection> copy = this.SelectionsInOrderShallowCopy();
            foreach (ISelection selection in copy)
            {
                selection.UpdateCaptions(args);
            }
        }

        /// <summary>
        /// Handles the situation where the variables in the report have changed and are no longer compatible with their
        /// previous configurations.  Updates the selections in this <see cref="SelectionCollection"/>.
        /// </summary>
        /// <param name="variables">The updated sets of selections after variables were changed in another <see cref="Plugin"/>.</param>
        /// <returns>The dimensions whose range selections on the across axis were affected by the changed variables.</returns>
        public IEnumerable<Dimension> UpdateVariables(IEnumerable<IVariableMember> variables)
        {
            List<Dimension> changedDimensions = new List<Dimension>();
            List<ISelection> copy = this.SelectionsInOrderShallowCopy();
            foreach (ISelection selection in copy)
            {
                // Only selections whose values actually changed are examined further.
                bool changed = selection.UpdateVariableValues(variables);
                if (!changed)
                {
                    continue;
                }

                // This depends only on variables, not on the current selection.
                IEnumerable<RelatedMemberVariableMember> changedMembers = variables.OfType<RelatedMemberVariableMember>();
                if (changedMembers.Any())
                {
                    SingleDimensionSelection rangeSelection = selection as SingleDimensionSelection;
                    // Only range members of dimensions on the across axis are reported, and only
                    // when their start or end member is one of the changed variables.
                    if (rangeSelection != null && this.report.AcrossAxis.Dimensions.Contains(rangeSelection.Dimension))
                    {
                        foreach (RangeMember rangeMember in rangeSelection.SelectedMembers.OfType<RangeMember>())
                        {
                            if (changedMembers.Contains(rangeMember.StartMember) || changedMembers.Contains(rangeMember.EndMember))
                            {
                                changedDimensions.Add(rangeSelection.Dimension);
                            }
                        }
                    }
                }
            }

            return changedDimensions;
        }

        /// <summary>
        /// Updates the selections that use the specified created dimensions, removing those that can no longer be updated.
        /// </summary>
        /// <typeparam name="T">The type of the created dimensions.</typeparam>
        /// <param name="dimensions">The updated dimensions.</param>
        /// <returns>The dimensions of the removed selections.</returns>
        public IEnumerable<Dimension> UpdateQuasaRiaCreatedDimensions<T>(IEnumerable<T> dimensions) where T : IQuasaRiaCreatedDimension
        {
            UniqueList<Dimension> removedDimensions = new UniqueList<Dimension>();
            // The loop runs over a snapshot, so removing a failed selection from the live list is
            // allowed. The removed dimensions are collected without duplicates.
            foreach (ISelection selection in this.SelectionsInOrderShallowCopy())
            {
                if (!selection.UpdateQuasaRiaCreatedDimensions(dimensions))
                {
                    this.SelectionsInOrderSyncDo(sio => sio.Remove(selection));
                    removedDimensions.AddRange(selection.Dimensions);
                }
            }

            return removedDimensions;
        }

        /// <summary>
        /// Replaces an already existing selection of the same dimensions as the selection being set, or adds it if it doesn't
        /// already exist.
        /// </summary>
        /// <param name="selection">The selection to set.</param>
        private void DoSetSelection(ISelection selection)
        {
            Contract.RequiresNotNull(selection, "selection");
            // UniqueList.Add decides how an entry that is already present is treated.
            this.SelectionsInOrderSyncDo(sio => sio.Add(selection));
        }
        
        private List<ISelection> SelectionsInOrderShallowCopy()
        {
            List<ISelection> copy;
            lock (this.selectionsInOrderSyncRoot)
            {
                copy = new List<ISelection>(this.selectionsInOrder);
            }

            return copy;
        }

        /// <summary>
        /// The delegate runs under the lock. Anything it returns that is still stored can be
        /// changed after the lock is released.
        /// </summary>
        private ISelection SelectionsInOrderSyncGet(Func<UniqueList<ISelection>, ISelection> predicate)
        {
            ISelection returnValue;
            lock (this.selectionsInOrderSyncRoot)
            {
                returnValue = predicate(this.selectionsInOrder);
            }

            return returnValue;
        }

        private void SelectionsInOrderSyncDo(Action<UniqueList<ISelection>> action)
        {
            lock (this.selectionsInOrderSyncRoot)
            {
                action(this.selectionsInOrder);
            }
        }

        /// <summary>
        /// This is a one-time upgrade, guarded by a serialized flag. It adds default selections for
        /// editable related variables and for all as-of-date variables.
        /// </summary>
        private void UpgradeVariableSelections()
        {
            if (!this.variablesEditableInSelectionsUpgraded)
            {
                VariablesPlugin variablesPlugin = this.report.PluginManager.GetIfExists<VariablesPlugin>();
                if (variablesPlugin != null)
                {
                    var allVariables = variablesPlugin.AllVariables();

                    foreach (RelatedMemberDimension variableDimension in allVariables.OfType<RelatedMemberDimension>().Where(v => v.VariableMember.EditableInSelections))
                    {
                        this.SelectionsInOrderSyncDo(sio => sio.Add(this.DefaultSelection(variableDimension)));
                    }

                    foreach (AsOfDateVariableDimension asOfDimension in allVariables.OfType<AsOfDateVariableDimension>())
                    {
                        this.SelectionsInOrderSyncDo(sio => sio.Add(this.DefaultSelection(asOfDimension)));
                    }
                }

                // The flag is set even when no VariablesPlugin exists, so the upgrade is never
                // attempted again for this collection.
                this.variablesEditableInSelectionsUpgraded = true;
            }
        }
    }
}
