/*
 * Stores user-defined caption overrides for an OLAP report and applies them as the report runs and
 * as the schema loads elements. Three JSON-persisted dictionaries hold them: free-text column
 * captions keyed by column tuple, per-dimension member caption formats, and element captions keyed
 * by an element caption key. Once Initialize has run, report events flow these captions into the
 * report spec before a run and into column headers after it, while schema events stamp overrides
 * onto each dimension and member as it is fetched. Library subscription and deserialization reset
 * feed element captions into the same keyed store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using QuasaRia.Core.Collections.Dictionaries;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Events;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Reports.Columns.Headings;
using QuasaRia.Core.Library;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Dimensions.Connections;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Hierarchies;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Library;
using QuasaRia.Core.Olap.Reports.Captions;
using QuasaRia.Core.Olap.Reports.Captions.ElementCaptionKeys;
using QuasaRia.Core.Olap.Reports.Columns;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Reports.Olap.Results;
using QuasaRia.Core.Olap.Schema;
using QuasaRia.Core.Olap.Schema.EventArgs;
using QuasaRia.Core.Reports.EventArgs;
using QuasaRia.Core.Reports.Olap.Captions;
using QuasaRia.Core.Reports.Olap.EventArgs;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Core.Reports.Plugins;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.Serialization.Reports;
using Newtonsoft.Json;
using ColumnHeader = QuasaRia.Core.Reports.Olap.Results.ColumnHeader;

namespace QuasaRia.Core.Reports.Olap.Plugins
{
    [JsonObject(MemberSerialization.OptIn)]
    [PluginPriority(PluginPriorityValue)]
    [LibraryObjectProvider(LibraryObjectProvider.Element_Captions)]
    public class CaptionsPlugin
        : OlapPlugin,
            ILibraryClientPlugin
    {
        /// <summary>
        /// Ordering priority passed to the PluginPriority attribute on this class.
        /// </summary>
        private const double PluginPriorityValue = 35;

        /// <summary>
        /// Column tuple to the raw caption the user typed, which may still contain "{...}" report
        /// macros; only values that differ from the default caption are kept.
        /// </summary>
        [JsonProperty]
        private JsonSerializableDictionary<OlapTuple, string> columnCaptions = new JsonSerializableDictionary<OlapTuple, string>();

        /// <summary>
        /// Caption format per dimension; lookups build a one-element tuple from a member's
        /// dimension and use it as the key.
        /// </summary>
        [JsonProperty]
        private JsonSerializableDictionary<OlapTuple, MemberCaption> memberCaptions = new JsonSerializableDictionary<OlapTuple, MemberCaption>();

        /// <summary>
        /// Only read by ResetElementCaptionNonPersistables, which moves its entries into
        /// elementCaptionsByKey and then sets it to null.
        /// </summary>
        [JsonProperty]
        [Obsolete("Use elementCaptionsByKey instead.")]
        private JsonSerializableDictionary<OlapElement, ElementCaption> elementCaptions = new JsonSerializableDictionary<OlapElement, ElementCaption>();

        [JsonProperty]
        private JsonSerializableDictionary<IElementCaptionKey, ElementCaption> elementCaptionsByKey =
            new JsonSerializableDictionary<IElementCaptionKey, ElementCaption>();

        /// <summary>
        /// Not serialized, so a deserialized instance starts false and Initialize will still
        /// register its handlers once.
        /// </summary>
        private bool initialized;

        public bool IsEmpty
        {
            get
            {
                // The obsolete elementCaptions dictionary is not counted, so a plugin holding only
                // entries not yet moved into elementCaptionsByKey reports itself empty.
                return
                    !columnCaptions.Any()
                    && !memberCaptions.Any()
                    && !elementCaptionsByKey.Any();
            }
        }

        public IEnumerable<ElementCaption> ElementCaptions
        {
            get
            {
                // Each caption is cloned so callers cannot change stored captions through the
                // returned objects.
                return elementCaptionsByKey
                    .Values
                    .Select(c => (ElementCaption)c.Clone());
            }
        }

        public Dictionary<OlapTuple, MemberCaption> MemberCaptions
        {
            get
            {
                // A fresh dictionary of clones is built on every read, so edits to the result
                // never reach the plugin; use SetMemberCaption to change stored values.
                Dictionary<OlapTuple, MemberCaption> result = new Dictionary<OlapTuple, MemberCaption>();
                memberCaptions.ForEach(kvp => result[kvp.Key] = (MemberCaption)kvp.Value.Clone());
                return result;
            }
        }

        public IEnumerable<LibraryObjectProvider> LibraryProviders
        {
            // Read from the attributes on the runtime type, which for this class include
            // Element_Captions.
            get { return LibraryObjectProviderAttribute.GetLibraryObjectProviders(GetType()); }
        }

        public CaptionsPlugin(OlapReport report, ISecurityInfo securityInfo)
            : base(report, securityInfo)
        {
            // Registers report and schema event handlers; the parameterless constructor skips
            // this, so Initialize must be called on instances made that way.
            Initialize(report, securityInfo);
        }

        public CaptionsPlugin() { }

        #region Column Captions

        public bool HasColumnCaption(OlapTuple tuple)
        {
            // Matches on the exact tuple, whereas GetColumnCaptionDefinition matches on the tuple
            // with members reduced to their selection members.
            ValidateTuple(tuple);
            return columnCaptions.ContainsKey(tuple);
        }

        public void SetColumnCaption(OlapTuple tuple, string columnCaption)
        {
            ValidateTuple(tuple);
            // Blank text, or text equal to the computed default, removes any override instead of
            // storing it, so only real overrides are kept and IsEmpty stays accurate.
            if(string.IsNullOrWhiteSpace(columnCaption)
                || columnCaption == DefaultTupleCaption(tuple, MemberCaptions))
            {
                ClearColumnCaption(tuple);
                return;
            }
            columnCaptions[tuple] = columnCaption;
        }

        public string GetColumnCaptionDefinition(OlapTuple tuple)
        {
            ValidateTuple(tuple);
            // Both the requested tuple and every stored key are reduced with ColumnCaptionKey, so
            // a stored caption also serves tuples whose members share the same selection members;
            // when several keys reduce alike, the first one enumerated wins.
            OlapTuple captionKey = ColumnCaptionKey(tuple);
            var kvps = columnCaptions.Where(k => ColumnCaptionKey(k.Key) == captionKey);
            string result;
            if(kvps.Any())
            {
                result = kvps.First().Value;
            }
            else
            {
                // With no override, the caption is built from dimension captions and member
                // captions as formatted by the current per-dimension formats.
                result = DefaultTupleCaption(tuple, MemberCaptions);
            }
            return result; 
        }

        public string GetColumnCaption(OlapTuple tuple)
        {
            String result = GetColumnCaptionDefinition(tuple);
            // Any "{" sends the text through the column heading evaluator; if it throws, the
            // header shows "Parsing Error:" followed by the tuple instead of failing the report.
            if(result.IndexOf("{") >= 0) //indicates a report macro inside the caption
            {
                try
                {
                    result = ProcessReportMacro(result, this.OlapReport, tuple);
                }
                catch
                {
                    result = String.Format("Parsing Error: {0}", tuple);
                }
            }
            return result;
        }

        public void ClearColumnCaption(OlapTuple tuple)
        {
            ValidateTuple(tuple);
            columnCaptions.Remove(tuple);
        }

        public void ClearAllColumnCaptions()
        {
            columnCaptions.Clear();
        }

        #endregion Column Captions

        public static Dictionary<OlapTuple, MemberCaption> GetMemberCaptionsFromPlugin(OlapReport report)
        {
            // A report without a CaptionsPlugin yields an empty dictionary, so default captions
            // then use a new MemberCaption for every member.
            Dictionary<OlapTuple, MemberCaption> result = report.PluginManager.GetIfExists<CaptionsPlugin>()?.MemberCaptions;
            if(result == null)
            {
                result = new Dictionary<OlapTuple, MemberCaption>();
            }
            return result;
        }

        public static String DefaultTupleCaption(OlapTuple tuple, OlapReport report)
        {
            return DefaultTupleCaption(tuple, GetMemberCaptionsFromPlugin(report));
        }

        public static string DefaultTupleCaption(OlapTuple tuple, Dictionary<OlapTuple, MemberCaption> memberCaptions)
        {
            // Walks the tuple in order, skips whitespace dimensions, and joins the non-blank parts
            // with newlines; for example a Product dimension followed by a member whose formatted
            // caption is Sales gives "Product", a line break, then "Sales".
            ValidateTuple(tuple);
            var elements = new List<string>();
            foreach(var m in tuple)
            {
                if(m is WhitespaceDimension)
                {
                    continue;
                }
                else if(m is Dimension)
                {
                    elements.Add(((Dimension)m).Caption);
                }
                else if(m is RelatedMemberVariableMember)
                {
                    var rmm = m as RelatedMemberVariableMember;
                    MemberCaption mc = GetMemberCaption(rmm, memberCaptions);
                    if(rmm != null)
                    {
                        // Related variable members are emitted as a column header macro rather
                        // than a resolved caption, so the text is filled in later when
                        // GetColumnCaption processes macros.
                        elements.Add(mc.ColumnHeaderMacro(rmm));
                    }
                }
                else if(m is Member)
                {
                    Member member = m as Member;
                    MemberCaption mc = GetMemberCaption(member, memberCaptions);
                    // Plain members are formatted with their dimension's stored caption format.
                    elements.Add(member.EvaluateMemberCaption(mc).GetValueAsString());
                }
                else
                {
                    // Any element that is neither a dimension nor a member stops caption building
                    // with an exception.
                    throw new NotImplementedException("Unknown element type: " + m.GetType().Name);
                }
            }
            return elements.JoinNonNullOrWhitespace(Environment.NewLine);
        }

        private static MemberCaption GetMemberCaption(Member member, Dictionary<OlapTuple, MemberCaption> memberCaptions)
        {
            // Keys by the member's dimension alone, matching how per-dimension formats are stored;
            // a missing entry gives a new MemberCaption.
            OlapTuple tuple = new OlapTuple(member.Dimension);
            if(!memberCaptions.TryGetValue(tuple, out MemberCaption result))
            {
                result = new MemberCaption();
            }
            return result;
        }

        public static string ProcessReportMacro(string expression, OlapReport report, OlapTuple tuple)
        {
            //parse
            var parser = new ColumnHeadingEvaluator(report, tuple);
            // The evaluator gets the report and the tuple, so macros resolve in the context of
            // that column.
            return parser.ProcessExpression(expression);
        }

        public static string CreateCodeAndCaption(OlapTuple tuple)
        {
            // Returns null when the tuple holds no members; dimensions are ignored and each member
            // gets one line in the code-and-caption format, ignoring stored member captions.
            String result = null;
            if (tuple.Elements.OfType<Member>().Any())
            {
                var sb = new StringBuilder();
                foreach (var m in tuple.Elements.OfType<Member>())
                {
                    if (m is RelatedMemberVariableMember)
                    {
                        sb.AppendLine(
                            MemberCaption.CodeAndCaption
                                .ColumnHeaderMacro(m));
                    }
                    else
                    {
                        sb.AppendLine(
                            m.EvaluateMemberCaption(MemberCaption.CodeAndCaption)
                                .ToString());
                    }
                }
                // TrimEnd drops the final line break added by AppendLine.
                result = sb.ToString().TrimEnd();
            }
            return result;
        }

        public static string CreateCaptionUsingVariables(OlapTuple tuple,
            Dictionary<OlapTuple, MemberCaption> memberCaptions)
        {
            // Returns null unless at least one related variable member is present; otherwise every
            // element gets one line, with variable members written as header macros and other
            // members formatted with their dimension's caption format.
            String result = null;
            if (tuple.Elements.OfType<RelatedMemberVariableMember>().Any())
            {
                var sb = new StringBuilder();
                foreach (Member m in tuple.Elements)
                {
                    MemberCaption mc = GetMemberCaption(m, memberCaptions);
                    if (m is RelatedMemberVariableMember)
                    {
                        sb.AppendLine(
                            mc.ColumnHeaderMacro(m));
                    }
                    else
                    {
                        sb.AppendLine(
                            m.EvaluateMemberCaption(mc)
                                .ToString());
                    }
                }
                result = sb.ToString().TrimEnd();
            }
            return result;
        }

        public static string CreatePrettyCaptionUsingVariables(OlapTuple tuple,
            OlapTuple tupleToLeft,
            Dictionary<OlapTuple, MemberCaption> memberCaptions)
        {
            // Returns null when the tuple has no members.
            String result = null;
            if (tuple.Elements.OfType<Member>().Any())
            {
                bool foundDif = false;
                var sb = new StringBuilder();
                for (int i = 0; i < tuple.Elements.Count(); i++)
                {
                    // Leading elements equal to the same position in the left-hand neighbor's
                    // tuple become empty lines; from the first difference on, every element is
                    // written. For example, with a left tuple (2023, Q1) and this tuple (2023,
                    // Q2), the first line is empty and the second line is the caption of Q2.
                    if (foundDif || tupleToLeft == null || tuple.ElementAt(i) != tupleToLeft.ElementAt(i))
                    {
                        var m = (Member)tuple.ElementAt(i);
                        if (m is RelatedMemberVariableMember)
                        {
                            // Written as a Caption macro on the member's unique name, resolved
                            // later by the column heading evaluator.
                            sb.AppendLine(
                                "{ Caption(" + m.UniqueName + ") }");
                        }
                        else
                        {
                            MemberCaption mc = GetMemberCaption(m, memberCaptions);
                            sb.AppendLine(
                                m.EvaluateMemberCaption(mc)
                                    .ToString());
                        }
                        foundDif = true;
                    }
                    else
                    {
                        sb.AppendLine("");
                    }
                }
                // Strips the final line terminator added by AppendLine, whatever the length of
                // Environment.NewLine on this platform.
                sb.TrimEnd(Environment.NewLine.Length);
                result = sb.ToString();
            }
            return result;
        }

        public static string CreateCaptionUsingVariableNames(OlapTuple tuple,
            Dictionary<OlapTuple, MemberCaption> memberCaptions)
        {
            // Returns null when the tuple holds no members; otherwise related variable members
            // contribute their Caption, other members their caption with no stored format applied,
            // and dimensions their Caption, one line each.
            String result = null;
            if (tuple.Elements.OfType<Member>().Any())
            {
                var sb = new StringBuilder();
                foreach (var element in tuple.Elements)
                {
                    var member = element as Member;
                    if (member != null)
                    {
                        if (member is RelatedMemberVariableMember)
                        {
                            sb.AppendLine(
                                ((RelatedMemberVariableMember)member).Caption
                                    .ToString());
                        }
                        else
                        {
                            sb.AppendLine(
                                member.EvaluateMemberCaption()
                                    .ToString());
                        }
                    }
                    else
                    {
                        var dimension = element as Dimension;
                        if (dimension != null)
                        {
                            sb.AppendLine(
                                dimension.Caption);
                        }
                    }
                }
                result = sb.ToString().TrimEnd();
            }
            return result;
        }

        #region MemberCaptions

        public bool HasMemberCaption(OlapTuple tuple)
        {
            ValidateTuple(tuple);
            return memberCaptions.ContainsKey(tuple);
        }

        public void SetMemberCaption(OlapTuple tuple, MemberCaption memberCaption)
        {
            ValidateTuple(tuple);
            // A null or empty format removes the entry, so only dimensions with a real format
            // remain stored.
            if (memberCaption == null || memberCaption.IsEmpty)
            {
                ClearMemberCaption(tuple);
                return;
            }
            memberCaptions[tuple] = memberCaption;
        }

        public MemberCaption GetMemberCaption(OlapTuple tuple)
        {
            // Returns null when no format is stored; a found value is cloned so callers cannot
            // change the stored one.
            MemberCaption result = null;
            ValidateTuple(tuple);
            if (memberCaptions.TryGetValue(tuple, out result))
            {
                result = (MemberCaption)result.Clone();
            }
            return result;
        }

        public void ClearAllMemberCaptions()
        {
            memberCaptions.Clear();
            memberCaptions = new JsonSerializableDictionary<OlapTuple, MemberCaption>();
        }

        public static void UpdateColumnHeaders(OlapQueryResult queryResult, OlapReport report)
        {
            // The results view, when present, carries its own header list and gets the same
            // treatment.
            UpdateColumnHeaders(queryResult.ColumnHeaders, report);
            if(queryResult.ResultsView != null)
            {
                UpdateColumnHeaders(queryResult.ResultsView.ColumnHeaders, report);
            }
        }

        #endregion MemberCaptions

        #region Element Captions

        public void SetElementCaption(OlapElement element, string caption)
        {
            Contract.RequiresNotNull(element, "element");
            Contract.RequiresNotNullOrEmpty(caption, "caption");

            // The key is derived from the element, so setting a caption for an element that
            // already has one replaces it.
            var caption1 = new ElementCaption(element, caption);
            elementCaptionsByKey[caption1.ElementCaptionKey] = caption1;
        }

        public string GetElementCaption(OlapElement element)
        {
            // Returns null for a null element or one with no stored caption; callers treat null as
            // keep the schema caption.
            string result = null;
            if(element != null)
            {
                IElementCaptionKey key = ElementCaption.GenerateElementCaptionKey(element);
                if (elementCaptionsByKey.TryGetValue(key, out ElementCaption ec))
                {
                    result = ec.Caption;
                }
            }
            return result;
        }

        public bool RemoveElementCaption(OlapElement element)
        {
            // Returns whether a caption with the element's key was present and removed.
            IElementCaptionKey key = ElementCaption.GenerateElementCaptionKey(element);
            return elementCaptionsByKey.Remove(key);
        }

        public void SetElementCaptions(IEnumerable<ElementCaption> captions)
        {
            Contract.RequiresNotNull(captions, "captions");

            // Replaces the whole set rather than merging, then refreshes the connection dimension
            // caption so it follows the new set.
            elementCaptionsByKey = new JsonSerializableDictionary<IElementCaptionKey, ElementCaption>();
            captions.ForEach(c => elementCaptionsByKey.Add(c.ElementCaptionKey, c));

            SetConnectionDimensionCaption(OlapReport.ConnectionDimension);
        }

        #endregion

        #region Serialization

        public override bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
        {
            // Runs after deserialization: library objects that were updated replace stored
            // captions with the same key, entries in the obsolete dictionary are moved to keyed
            // form, and the connection dimension caption is reapplied.
            base.ResetNonPersistables(args);
            var olapArgs = (OlapResetNonPersistablesEventArgs)args;
            foreach (var lo in olapArgs.UpdatedLibraryObjects.OfType<ElementCaption>())
            {
                elementCaptionsByKey[lo.ElementCaptionKey] = lo;
            }
            ResetElementCaptionNonPersistables(olapArgs);
            SetConnectionDimensionCaption(olapArgs.Report.ConnectionDimension);
            // Rollup members inside column caption keys also need their non-persisted state
            // rebuilt.
            columnCaptions
                .SelectMany((m) => m.Key)
                .OfType<ColumnRollupMember>()
                .ForEach(crm =>
                {
                    crm.ResetNonPersistables(args);
                });
            
            return true;
        }

        #endregion Serialization

        #region Event Handlers

        public override void Initialize(Report report, ISecurityInfo securityInfo)
         {
            // The flag keeps a second call from registering every handler twice.
            if(!initialized)
            {
                base.Initialize(report, securityInfo);
                OlapReport.PivotChanged.Add(OnPivotChanged);
                OlapReport.SelectionChanged.Add(OnSelectionChanged);
                OlapReport.BeforeReportRun += OnBeforeReportRun;
                OlapReport.ColumnsRemoved.Add(OnColumnsRemoved);
                OlapReport.AfterReportRun += OnAfterReportRun;
                
                // Schema hooks let overrides be applied to each dimension and member as it is
                // fetched, not only to elements already loaded.
                var si = OlapReport.Schema;
                si.AfterGetDimension.Add(OnAfterGetDimension);
                si.AfterGetDimensions.Add(OnAfterGetDimensions);
                si.AfterGetMember.Add(OnAfterGetMember);
                si.AfterGetMembers.Add(OnAfterGetMembers);
                initialized = true;
            }
         }

        public override void Dispose()
        {
            // Unhooks report and schema handlers registered in Initialize before base disposal.
            if(!disposed)
            {
                Report.BeforeReportRun -= OnBeforeReportRun;
                var si = OlapReport.Schema;
                OlapReport.PivotChanged.Remove(OnPivotChanged);
                OlapReport.SelectionChanged.Remove(OnSelectionChanged);
                OlapReport.BeforeReportRun -= OnBeforeReportRun;
                OlapReport.ColumnsRemoved.Remove(OnColumnsRemoved);
                OlapReport.AfterReportRun -= OnAfterReportRun;
                si.AfterGetDimension.Remove(OnAfterGetDimension);
                si.AfterGetDimensions.Remove(OnAfterGetDimensions);
                si.AfterGetMember.Remove(OnAfterGetMember);
                si.AfterGetMembers.Remove(OnAfterGetMembers);
                base.Dispose();
            }
        }

        #region Library Subscription

        public IEnumerable<AvailableLibraryObject> AvailableLibraryObjects(LibraryObjectProvider libraryObjectProvider)
        {
            var result = new List<AvailableLibraryObject>();
            // Offers one library object per stored element caption, all tagged with the provider
            // passed in.
            foreach (ElementCaption captions in elementCaptionsByKey.Values)
            {
                result.Add(
                    new AvailableLibraryObject(captions, libraryObjectProvider));
            }
            return result;
        }

        public static LibraryObjectProvider HandlesObjectType(ILibraryObject libraryObject)
        {
            LibraryObjectProvider result;
            if(libraryObject is ElementCaption)
            {
                result = LibraryObjectProvider.Element_Captions;
            }
            else
            {
                // Any other object maps to the enum's default value.
                result = default(LibraryObjectProvider);
            }
            return result;
        }

        public IEnumerable<ILibraryObject> Subscribe(IEnumerable<ILibraryObject> libraryObjects)
        {
            // Always returns an empty sequence; the effect is storing the captions and raising
            // CaptionsChanged.
            IEnumerable<ILibraryObject> result = Enumerable.Empty<ILibraryObject>();
            if(libraryObjects.Any())
            {
                Dictionary<OlapElement, String> captions = new Dictionary<OlapElement, String>();
                foreach(ElementCaption elementCaption in libraryObjects)
                {
                    elementCaptionsByKey[elementCaption.ElementCaptionKey] = elementCaption;
                    // The element is resolved from the schema and cloned before the override is
                    // set, so the element the schema returned is not changed here; the clone
                    // carries the new caption in the event data.
                    OlapElement element = elementCaption.ElementCaptionKey.GetElement(OlapReport.Schema, OlapReport.CubeUniqueName);
                    element = (OlapElement)element.Clone();
                    element.SetCaptionOverride(elementCaption.Caption);
                    captions[element] = elementCaption.Caption;
                }
                // Raised once for the whole batch, and only when at least one object was given.
                OlapReport.OnCaptionsChanged(this, new Core.Olap.Reports.EventArgs.CaptionsChangedEventArgs(captions));
            }
            return result;
        }

        public void UpdateVariables(IEnumerable<IVariableMember> variables)
        {
            // Pushes current variable values into the tuples used as keys of both caption
            // dictionaries.
            foreach (KeyValuePair<OlapTuple, string> kvp in columnCaptions)
            {
                kvp.Key.UpdateVariableValues(variables);
            }
            foreach (KeyValuePair<OlapTuple, MemberCaption> kvp in memberCaptions)
            {
                kvp.Key.UpdateVariableValues(variables);
            }
        }

        #endregion

        private void ClearMemberCaption(OlapTuple tuple)
        {
            ValidateTuple(tuple);
            memberCaptions.Remove(tuple);
        }

        private static void ValidateTuple(OlapTuple tuple)
        {
            // Null tuples and tuples with no elements are rejected before any dictionary access.
            Contract.RequiresNotNull(tuple, "tuple");
            Contract.Requires<ArgumentException>(tuple.Any(), "tuple does not have any elements");
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ClearObsoleteCaptions();
        }

        private void OnPivotChanged(object sender, PriorityEventHandlerEventArgs e)
        {
            ClearObsoleteCaptions();
        }

        private void ClearObsoleteCaptions()
        {
            var activeTuples = OlapReport.ColumnDefinitions.Select(c => c.Tuple);
            // Copied into a list first so removing captions does not change the key collection
            // while it is being walked; a column caption is dropped once its tuple no longer
            // belongs to any column definition.
            var removableTuples = columnCaptions.Keys.Except(activeTuples).ToList();
            foreach (var tuple in removableTuples.ToList())
            {
                ClearColumnCaption(tuple);
            }

            foreach (var tuple in new List<OlapTuple>(OlapReport.DownAxis.Dimensions
                .Union(OlapReport.AcrossAxis.Dimensions)
                .Select(d => new OlapTuple(d))
                .Except(memberCaptions.Keys)))
            {
                ClearMemberCaption(tuple);
            }
        }

        private void OnBeforeReportRun(object sender, BeforeReportRunEventArgs e)
        {
            // Clones go into the spec so the run works on its own copies of member formats.
            var olapSpec = (OlapReportSpec)e.ReportSpec;
            foreach (var kvp in memberCaptions)
            {
                olapSpec.MemberCaptions[kvp.Key] = (MemberCaption)kvp.Value.Clone();
            }
            foreach (var kvp in elementCaptionsByKey)
            {
                // Only member captions are copied here, keyed by the member's selection member;
                // keys that no longer resolve to a member in the schema are skipped.
                var memberKey = kvp.Key as MemberElementCaptionKey;
                if(memberKey != null)
                {
                    var member = (Member)memberKey.GetElement(OlapReport.Schema, OlapReport.CubeUniqueName);
                    if(member != null)
                    {
                        var member2 = member.SelectionMember();
                        var value = (ElementCaption)kvp.Value.Clone();
                        olapSpec.ElementCaptionsBySelectionMember[member2] = value;
                    }
                }
            }
        }

        private void OnAfterReportRun(object sender, AfterReportRunEventArgs e)
        {
            // Fills the finished result's headers with captions and user-defined flags.
            UpdateColumnHeaders((OlapQueryResult)e.QueryResult, OlapReport);
        }

        private static void UpdateColumnHeaders(IEnumerable<ColumnHeader> columnHeaders, OlapReport report)
        {
            if(columnHeaders != null)
            {
                CaptionsPlugin captionsPlugin = report.PluginManager.GetIfExists<CaptionsPlugin>();
                foreach(ColumnHeader columnHeader in columnHeaders)
                {
                    // Without a plugin the flag is false and only macros already in the header
                    // caption are evaluated; with one, the caption is fully replaced by the
                    // override or the default caption.
                    columnHeader.HasUserDefinedCaption = captionsPlugin?.HasColumnCaption(columnHeader.Tuple) ?? false;
                    if(captionsPlugin == null)
                    {
                        if (columnHeader.Caption.Contains("{"))
                        {
                            columnHeader.Caption = ProcessReportMacro(columnHeader.Caption, report, columnHeader.Tuple);
                        }
                    }
                    else
                    {
                        columnHeader.Caption = captionsPlugin.GetColumnCaption(columnHeader.Tuple);
                    }
                }
            }
        }

        private void OnColumnsRemoved(object sender, ColumnsRemovedEventArgs e)
        {
            // A removed column loses both its column caption and any member format keyed by the
            // same tuple.
            foreach(var col in e.RemovedColumns)
            {
                ClearColumnCaption(col.Tuple);
                ClearMemberCaption(col.Tuple);
            }
        }

        #region Schema Change Handling

        private void OnAfterGetMembers(object sender, GetMembersEventArgs args)
        {
            // Each member handed out by the schema gets its stored caption override, if any.
            args.Result.ForEach(m => SetCaptionOverride(m));
        }

        private void OnAfterGetMember(object sender, GetMemberEventArgs args)
        {
            SetCaptionOverride(args.Result);
        }

        private void OnAfterGetDimensions(object sender, GetDimensionsEventArgs args)
        {
            args.Result.ForEach(d => SetDimensionCaption(d));
        }

        private void OnAfterGetDimension(object sender, GetDimensionEventArgs args)
        {
            var dimension = args.Result;
            SetDimensionCaption(dimension);
        }

        private void SetDimensionCaption(Dimension dimension)
        {
            // Only overwrites the caption when an override exists, then repeats the step for each
            // attribute dimension so attribute captions are covered too.
            string caption = GetElementCaption(dimension);
            if(caption != null)
            {
                dimension.Caption = caption;
            }

            if(dimension is IHasAttributes)
            {
                foreach(AttributeDimension attributeDimension in((IHasAttributes)dimension).Attributes)
                {
                    SetDimensionCaption(attributeDimension);
                }
            }
        }

        private void SetCaptionOverride(Member member)
        {
            var caption = GetElementCaption(member);
            if(caption != null)
            {
                member.SetCaptionOverride(caption);
            }
        }

        private void SetConnectionDimensionCaption(ConnectionDimension connectionDimension)
        {
            // Falls back to "Connections" when no override is stored or the stored one is blank.
            connectionDimension.Caption = GetElementCaption(connectionDimension);
            if(string.IsNullOrWhiteSpace(connectionDimension.Caption))
            {
                connectionDimension.Caption = "Connections";
            }
        }

        #endregion Schema Change Handling

        private OlapTuple ColumnCaptionKey(OlapTuple tuple)
        {
            // Builds the lookup form of a column tuple: each plain member is replaced by its
            // selection member, while related variable members and dimensions are kept as they
            // are.
            OlapTuple result = new OlapTuple();
            foreach(OlapElement element in tuple)
            {
                OlapElement captionKey = element;
                if((captionKey as RelatedMemberVariableMember) == null)
                {
                    var member = element as Member;
                    if(member != null)
                    {
                        captionKey = member.SelectionMember();
                    }
                }
                result.Add(captionKey);
            }
            return result;
        }


        private void ResetElementCaptionNonPersistables(OlapResetNonPersistablesEventArgs olapArgs)
        {
            // Moves each entry from the obsolete dictionary into elementCaptionsByKey under a key
            // generated from its element, clears the element reference, then sets the obsolete
            // dictionary to null so this runs only once.
            if(elementCaptions != null)
            {
                foreach (var e in elementCaptions.Values)
                {
                    var key = ElementCaption.GenerateElementCaptionKey(e.Element);
                    e.Element = null;
                    e.ElementCaptionKey = key;
                    elementCaptionsByKey[key] = e;
                }
                elementCaptions = null;
            }
        }

        #endregion Event Handlers
    }
}
