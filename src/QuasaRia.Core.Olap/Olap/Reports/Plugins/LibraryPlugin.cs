/*
 * Keeps the report's persisted list of library subscriptions and reconciles it with the
 * repository, and finds the library client plugins that own each kind of library object.
 * Subscribe, Unsubscribe and Save edit the subscriptions list. ResetNonPersistables then fetches
 * descriptors for every subscribed id, drops subscriptions whose object is deleted, and
 * deserializes the rest into the event args' UpdatedLibraryObjects. FixDuplicateIds reads that
 * same list to decide which objects sharing an id get fresh ids. The static lookups scan this
 * assembly for ILibraryClientPlugin types and read their provider attributes. They also call each
 * type's static HandlesObjectType through reflection.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Library;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Olap.Library;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Repository;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Plugins;
using QuasaRia.Core.Reports;
using QuasaRia.Core.Serialization.Reports;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.Validation;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRia.Core.Olap.Reports.Plugins
{
    /// <summary>
    /// With OptIn serialization only members marked JsonProperty are written, so the subscriptions
    /// list is the only persisted state; the initialized flag and the static map are not.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [PluginPriority(PluginPriorityValue)]
    public class LibraryPlugin	:	OlapPlugin
    {

        #region Constants

        /// <summary>
        /// Attribute arguments must be compile-time constants, hence a const rather than a static
        /// field.
        /// </summary>
        private const double PluginPriorityValue = 10D;

        #endregion

        #region Static Fields

        /// <summary>
        /// Guards the one-time build of the provider map below, since the map is static and shared
        /// by every report in the process.
        /// </summary>
        private static readonly object lockPluginTypeToLibraryObjectProvider = new object();

        /// <summary>
        /// Stays null until BuildPluginTypeToLibraryObjectProviderMap first runs; afterwards it
        /// maps each ILibraryClientPlugin type in this assembly to the providers named in its
        /// attributes.
        /// </summary>
        private static Dictionary<Type, LibraryObjectProvider[]> pluginTypeToLibraryObjectProvider;

        #endregion

        #region Instance Fields

        /// <summary>
        /// Not serialized, so every deserialized instance starts with false.
        /// </summary>
        private bool initialized = false;

        /// <summary>
        /// Subscribe keeps at most one entry per RepositoryObjectId, but Save stores whatever
        /// sequence it is given, duplicates included.
        /// </summary>
        [JsonProperty]
        private List<LibrarySubscription> subscriptions = new List<LibrarySubscription>();

        #endregion

        #region Constructors

        /// <summary>
        /// Sets neither report nor security info; Initialize must be called before the instance is
        /// used with a report.
        /// </summary>
        public LibraryPlugin() { }

        public LibraryPlugin(OlapReport report, ISecurityInfo securityInfo) : base(report, securityInfo)
        {
            Initialize(report, securityInfo);
        }

        #endregion

        #region Operations

        /// <summary>
        /// Each enumeration clones the stored subscriptions, so callers can change the returned
        /// objects without touching this plugin's list.
        /// </summary>
        public IEnumerable<LibrarySubscription> Subscriptions
            => subscriptions.Select(s => s.Clone()).Cast<LibrarySubscription>();

        /// <summary>
        /// Returns false both when the report has no LibraryPlugin and when a subscription exists
        /// but its repository object is flagged as missing.
        /// </summary>
        public static bool IsSubscribed(Guid libraryObjectId, OlapReport report)
        {
            Contract.RequiresNotEmpty(libraryObjectId, nameof(libraryObjectId));
            Contract.RequiresNotNull(report, nameof(report));

            LibraryPlugin plugin = report.PluginManager.GetIfExists<LibraryPlugin>();
            return plugin?.IsSubscribed(libraryObjectId) ?? false;
        }

		/// <summary>
		/// Replaces the whole list; RepositoryObjectExists is kept exactly as set on the given
		/// subscriptions.
		/// </summary>
		public void Save(IEnumerable<LibrarySubscription> subscriptions)
		{
			Contract.RequiresNotNull(subscriptions, nameof(subscriptions));

			// The given sequence is copied before the list is cleared and refilled, so it may be
			// drawn from this plugin's own list.
			List<LibrarySubscription> newSubscriptions = subscriptions.ToList();
			this.subscriptions.Clear();
			this.subscriptions.AddRange(newSubscriptions);
		}

        /// <summary>
        /// Removing first keeps one subscription per repository object id, so subscribing twice to
        /// the same id leaves only the newer provider.
        /// </summary>
        public void Subscribe(Guid repositoryObjectId, LibraryObjectProvider libraryObjectProvider)
        {
            // If the subscription already exists, replace it
            RemoveSubscriptions(repositoryObjectId);

            // Add the new subscription
            LibrarySubscription subscription = new LibrarySubscription(repositoryObjectId, libraryObjectProvider);
            // Assumed to exist without asking the repository; CheckSubscribedObjectsInRepository
            // or the next ResetNonPersistables corrects this flag.
            subscription.RepositoryObjectExists = true;
            subscriptions.Add(subscription);
        }

		/// <summary>
		/// Collects every object offered by every library client plugin, walking plugins in
		/// PluginsInOrder order and each plugin's providers in turn. An object already subscribed
		/// gets its Subscription filled from a new subscription built from its id and the current
		/// provider, not from the stored one. A stored subscription flagged as missing still counts
		/// here, unlike in IsSubscribed.
		/// </summary>
		public static IEnumerable<AvailableLibraryObject> AvailableLibraryObjects(OlapReport report)
		{
			Contract.RequiresNotNull(report, nameof(report));

			List<AvailableLibraryObject> result = new List<AvailableLibraryObject>();
			LibraryPlugin libraryPlugin = report.PluginManager.GetIfExists<LibraryPlugin>();
			bool hasLibraryPlugin = (libraryPlugin != null);

            // Ask all library client plugins for the library objects they wish subscribe to
            foreach (ILibraryClientPlugin libraryClientPlugin in report.PluginManager.PluginsInOrder().OfType<ILibraryClientPlugin>())
			{
				foreach (LibraryObjectProvider libraryObjectProvider in libraryClientPlugin.LibraryProviders)
				{
					foreach (AvailableLibraryObject availableLibraryObject in libraryClientPlugin.AvailableLibraryObjects(libraryObjectProvider))
					{
						if (hasLibraryPlugin && (libraryPlugin.GetSubscription(availableLibraryObject.LibraryObject.Id) != null))
						{
							LibrarySubscription subscription = new LibrarySubscription(availableLibraryObject.LibraryObject.Id, libraryObjectProvider);
							availableLibraryObject.Subscription.CopyFrom(subscription);
						}

						result.Add(availableLibraryObject);
					}
				}
			}

			return result;
		}

        /// <summary>
        /// Returns the first provider other than None that a client plugin type's static
        /// HandlesObjectType reports for the object, or None when no type claims it. Any plugin
        /// type lacking that method throws as soon as the loop reaches it.
        /// </summary>
        public static LibraryObjectProvider LibraryObjectProviderForObject(ILibraryObject libraryObject)
        {
            Contract.RequiresNotNull(libraryObject, nameof(libraryObject));

            BuildPluginTypeToLibraryObjectProviderMap();

            // HandlesObjectType(ILibraryObject)
            Type[] parameterTypes = new Type[] { typeof(ILibraryObject) };

            // Ask each of the library client plugins if they handle this object type
            foreach (var item in pluginTypeToLibraryObjectProvider)
            {
                Type pluginType = item.Key;

                // Check if the plugin implements the static HandlesObjectType method.
                System.Reflection.MethodInfo handlesType = pluginType.GetMethod("HandlesObjectType", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, parameterTypes, null);
                if (handlesType == null) throw new InvalidOperationException(
                    "Expected class " + pluginType.FullName + " to have public static method HandlesObjectType(ILibraryObject) returning LibraryObjectProvider.");

                // The ILibraryObject array is passed where object[] is expected through array
                // covariance, so Invoke receives exactly one argument.
                object[] parameters = new ILibraryObject[] { libraryObject };
                LibraryObjectProvider result = (LibraryObjectProvider)handlesType.Invoke(null, parameters);
                if (result != LibraryObjectProvider.None)
                {
                    return result;
                }
            }

            return LibraryObjectProvider.None;
        }

        /// <summary>
        /// A subscription whose object was found deleted or absent in the repository returns false,
        /// the same as no subscription.
        /// </summary>
        public bool IsSubscribed(Guid libraryObjectId)
        {
            Contract.RequiresNotEmpty(libraryObjectId, nameof(libraryObjectId));

            LibrarySubscription subscription = GetSubscription(libraryObjectId);
            return subscription?.RepositoryObjectExists ?? false;
        }

        /// <summary>
        /// Returns false when no subscription had this id.
        /// </summary>
        public bool Unsubscribe(Guid libraryObjectId)
        {
            return RemoveSubscriptions(libraryObjectId);
        }

        public void UnsubscribeAll(LibraryObjectProvider libraryObjectProvider)
        {
            // The matches are copied into a new list first, because removing from subscriptions
            // while enumerating its Where query would throw.
            List<LibrarySubscription> subscriptionsToRemove = new List<LibrarySubscription>(subscriptions.Where(s => s.LibraryObjectProvider == libraryObjectProvider));
            foreach (LibrarySubscription subscription in subscriptionsToRemove)
            {
                Remove(subscription);
            }
        }

        /// <summary>
        /// The base class is initialized on every call; only the local flag is guarded.
        /// </summary>
        public override void Initialize(Report report, ISecurityInfo securityInfo)
        {
            base.Initialize(report, securityInfo);

            if (!initialized)
            {
                initialized = true;
            }
        }

        /// <summary>
        /// The base result is passed through unchanged; subscribed library objects are reloaded
        /// only after the base reset has run.
        /// </summary>
        public override bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
        {
            bool newReport = base.ResetNonPersistables(args);

            LoadChangedLibraryObjects(args);

            return newReport;
        }

        /// <summary>
        /// Already created plugins are checked through their LibraryProviders property first. If
        /// none matches, the provider attributes on every client plugin type in the assembly are
        /// read, and the first match is fetched through PluginManager.Get. Returns null when no
        /// type lists the provider.
        /// </summary>
        public static ILibraryClientPlugin GetPlugin(LibraryObjectProvider libraryObjectProvider, OlapReport report)
        {
            ILibraryClientPlugin plugin = null;

            // If the plugin has been instantiated, check supported providers
            plugin = report.PluginManager.PluginsInOrder().OfType<ILibraryClientPlugin>().FirstOrDefault(p => p.LibraryProviders.Contains(libraryObjectProvider));

            if (plugin == null)
            {
                // If the plugin has not been instantiated, check attributes, not property.
                Type[] libraryClientPlugins = LibraryClientPluginTypes();
                // The plugin == null test stops the scan at the first matching type.
                for (int i = 0; ((plugin == null) && (i < libraryClientPlugins.Count())); i++)
                {
                    Type pluginType = libraryClientPlugins[i];
                    if (LibraryObjectProviderAttribute.GetLibraryObjectProviders(pluginType).Contains(libraryObjectProvider))
                    {
                        plugin = (ILibraryClientPlugin)report.PluginManager.Get(pluginType);
                    }
                }
            }

            return plugin;
        }

        /// <summary>
        /// A CalculatedMember is reset through PluginResetNonPersistables instead of its ordinary
        /// ResetNonPersistables; every other library object uses its own method.
        /// </summary>
        public static bool ResetLibraryObjectNonPersistables(ILibraryObject libraryObject, ResetNonPersistablesEventArgs args)
        {
            bool result;
            CalculatedMember calculatedMember = libraryObject as CalculatedMember;
            if (calculatedMember == null)
            {
                result = libraryObject.ResetNonPersistables(args);
            }
            else
            {
                result = calculatedMember.PluginResetNonPersistables(args);
            }
            return result;
        }



		/// <summary>
		/// Refreshes only the existence flags and removes nothing. Each flag is first cleared, then
		/// set to true only when the repository returned a descriptor for that id and the
		/// descriptor is not marked deleted.
		/// </summary>
		public void CheckSubscribedObjectsInRepository()
        {
            IQuasaRiaRepository repository = IocContainer.Instance.Get<IQuasaRiaRepository>();

            // Use strings to avoid format issues during comparison.
            IEnumerable<string> subscribedObjectIds = subscriptions.Select(s => s.RepositoryObjectId.ToString());

            // Query the repository for all of the objects which are subscribed
            Dictionary<Guid, RepositoryObjectDescriptor> repositoryObjects =
                repository.RepositoryObjects.GetRepositoryObjectDescriptors(subscribedObjectIds, includeSerializedObject: false).ToUniqueDictionary(d => d.Id);

            foreach (LibrarySubscription subscription in subscriptions)
            {
                subscription.RepositoryObjectExists = false;

                RepositoryObjectDescriptor repositoryObject;
                if (repositoryObjects.TryGetValue(subscription.RepositoryObjectId, out repositoryObject))
                {
                    subscription.RepositoryObjectExists = !repositoryObject.Deleted;
                }
            }
        }

        /// <summary>
        /// Returns null, with validationMessages null, when there is no subscription, the
        /// subscription is flagged missing, the object is deleted, or it is not strictly newer. For
        /// example, a DateModified equal to ifNewerThan returns null because the comparison is
        /// strict.
        /// </summary>
        public ILibraryObject GetLibraryObject(Guid repositoryObjectId, DateTime ifNewerThan, out IEnumerable<ValidationMessage> validationMessages)
		{
			ILibraryObject result = null;
			validationMessages = null;

			LibrarySubscription subscription = GetSubscription(repositoryObjectId);
			if ((subscription != null) && subscription.RepositoryObjectExists)
			{
				IQuasaRiaRepository repository = IocContainer.Instance.Get<IQuasaRiaRepository>();

				RepositoryObjectDescriptor updated = repository.RepositoryObjects.GetRepositoryObjectDescriptor(subscription.RepositoryObjectId.ToString(), includeSerializedObject: true);
				if ((updated.DateModified > ifNewerThan) && (!updated.Deleted))
				{
					result = repository.RepositoryObjects.Deserialize<RepositoryLibraryObject>(updated.Id.ToString(), updated.Name, updated.SerializedObject, out validationMessages).WrappedObject;
				}
			}

			return result;
		}

		/// <summary>
		/// Objects are grouped by Id, and only groups of two or more are handled. Given three
		/// objects sharing id X, if X is in UpdatedLibraryObjects and exactly one of the three
		/// equals that object, the other two get new ids. If none or several equal it, no ids
		/// change. If X is not in UpdatedLibraryObjects, all three get new ids.
		/// </summary>
		public static void FixDuplicateIds(IEnumerable<ILibraryObject> libraryObjects, OlapResetNonPersistablesEventArgs olapArgs)
		{
			IEnumerable<IGrouping<Guid, ILibraryObject>> duplicateIdGroups = libraryObjects.GroupBy(c => c.Id).Where(grp => grp.Count() > 1);

			// Returning here avoids resolving a logger and building the lookup when no ids are
			// duplicated.
			if (duplicateIdGroups.Any() == false)
			{
				return;
			}
			ILogger logger = IocContainer.Instance.Get<ILogger<LibraryPlugin>>();
			// ToDictionary throws ArgumentException if UpdatedLibraryObjects holds two objects
			// with the same Id.
			Dictionary<Guid, ILibraryObject> subscribedObjectsById = olapArgs.UpdatedLibraryObjects.ToDictionary(lo => lo.Id);
			foreach (IGrouping<Guid, ILibraryObject> group in duplicateIdGroups)
			{
				if (subscribedObjectsById.TryGetValue(group.Key, out ILibraryObject subscribed))
				{
					// Count the number of objects in the group which match the suscribed object.
					// If only one of them matches, we regenerate new IDs for the others. 
					List<ILibraryObject> matches = group.Where(lo => object.Equals(lo, subscribed)).ToList(); 
					// The one matching object keeps the subscribed id so it stays linked to its
					// library subscription.
					if(matches.Count == 1)
					{						
						logger.LogDebug(
							"Generating fresh IDs for objects of type '{type}' which had the same ID, except the one ('{match}') which is subscribed from the library: {objects}",
							group.First().GetType().Name, matches.First().Name, group.Except(matches).Select(lo=>lo.Name).JoinNonNullOrWhitespace(", "));
						group.Except(matches).ForEach(lo => lo.RegenerateLibraryObjectId());
					}
					else
					{
						logger.LogDebug(
							"Not generating fresh IDs for objects of type '{type}' which had the same ID because one of them is subscribed from the library: {objects}",
							group.First().GetType().Name, group.Select(lo => lo.Name).JoinNonNullOrWhitespace(", "));
					}
				}
				else
				{
					logger.LogDebug(
						"Generating fresh IDs for objects of type '{type}' which had the same ID: {objects}", 
						group.First().GetType().Name, group.Select(lo=>lo.Name).JoinNonNullOrWhitespace(", "));
					group.ForEach(lo => lo.RegenerateLibraryObjectId());
				}
			}
		}

		#endregion

		#region Private Static Methods

		/// <summary>
		/// Checking for null inside the lock makes the first caller build the map while later or
		/// concurrent callers reuse it.
		/// </summary>
		private static void BuildPluginTypeToLibraryObjectProviderMap()
        {
            lock (lockPluginTypeToLibraryObjectProvider)
            {
                if (pluginTypeToLibraryObjectProvider == null)
                {
                    pluginTypeToLibraryObjectProvider = new Dictionary<Type, LibraryObjectProvider[]>();

                    // Collect the providers of each of the library client plugin types
                    foreach (Type libraryClientPluginType in LibraryClientPluginTypes())
                    {
                        LibraryObjectProvider[] providers = LibraryObjectProviderAttribute.GetLibraryObjectProviders(libraryClientPluginType);
                        // A None entry in a type's providers is treated as a missing
                        // LibraryObjectProvider attribute.
                        if (providers.Contains(LibraryObjectProvider.None))
                        {
                            throw new InvalidOperationException("Class " + libraryClientPluginType.FullName + " implements ILibraryClientPlugin but is missing the LibraryObjectProvider attribute.");
                        }

                        pluginTypeToLibraryObjectProvider[libraryClientPluginType] = providers;
                    }
                }
            }
        }

        /// <summary>
        /// Scans only the assembly that defines LibraryPlugin, and scans it again on every call.
        /// Any type assignable to ILibraryClientPlugin is returned except the interface itself.
        /// </summary>
        private static Type[] LibraryClientPluginTypes()
        {
            Type clientPluginType = typeof(ILibraryClientPlugin);
            return typeof(LibraryPlugin).Assembly.GetTypes().Where(t => (t != clientPluginType) && clientPluginType.IsAssignableFrom(t)).ToArray();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns the first match only; with duplicates from Save, later ones are not seen here.
        /// </summary>
        private LibrarySubscription GetSubscription(Guid repositoryObjectId)
        {
            return subscriptions.FirstOrDefault(s => s.RepositoryObjectId == repositoryObjectId);
        }

        private bool Remove(LibrarySubscription subscription)
        {
            return subscriptions.Remove(subscription);
        }

        /// <summary>
        /// Does nothing when there are no subscriptions. Otherwise args must be an
        /// OlapResetNonPersistablesEventArgs, or the cast throws. Every non-deleted subscribed
        /// object the repository returns is deserialized and added to UpdatedLibraryObjects,
        /// whatever its modification date.
        /// </summary>
        private void LoadChangedLibraryObjects(ResetNonPersistablesEventArgs args)
        {
            if (subscriptions.Any())
            {
                OlapResetNonPersistablesEventArgs olapArgs = (OlapResetNonPersistablesEventArgs)args;
                // Keyed by the Guid's string form so it matches the string ids sent to the
                // repository.
                Dictionary<string, LibrarySubscription> subscriptionLookup = subscriptions.ToUniqueDictionary(s => s.RepositoryObjectId.ToString());

                IQuasaRiaRepository repository = IocContainer.Instance.Get<IQuasaRiaRepository>();

                // Use strings to avoid format issues during comparison.
                IEnumerable<string> subscribedObjectIds = subscriptions.Select(s => s.RepositoryObjectId.ToString());
                IEnumerable<RepositoryObjectDescriptor> updatedObjects = repository.RepositoryObjects.GetRepositoryObjectDescriptors(subscribedObjectIds, includeSerializedObject: true);

                foreach (RepositoryObjectDescriptor updatedObject in updatedObjects)
                {
                    if (updatedObject.Deleted)
                    {
                        // Remove subscriptions if the repository object has been deleted.
                        LibrarySubscription deletedSubscription = subscriptions.FirstOrDefault(s => s.RepositoryObjectId == updatedObject.Id);
                        if (deletedSubscription != null)
                        {
                            // Only the first subscription with this id is removed.
                            subscriptions.Remove(deletedSubscription);
                        }
                    }
                    else
                    {
                        // Deserialize the updated object and update the library object.
                        IEnumerable<ValidationMessage> validationMessages;
                        RepositoryLibraryObject libraryObject = repository.RepositoryObjects.Deserialize<RepositoryLibraryObject>(updatedObject.Id.ToString(), updatedObject.Name, updatedObject.SerializedObject, out validationMessages);
                        // Validation problems from deserializing are reported through the reset
                        // args instead of stopping the reload.
                        validationMessages.ForEach(m => args.AddValidationMessage(m.Message, m.Level));

                        olapArgs.UpdatedLibraryObjects.Add(libraryObject.WrappedObject);

                        LibrarySubscription subscription;
                        if (subscriptionLookup.TryGetValue(updatedObject.Id.ToString(), out subscription))
                        {
                            subscription.RepositoryObjectExists = true;
                        }
                    }
                }

                // Any subscribed id for which the repository returned no descriptor is flagged
                // missing but keeps its subscription.
                Dictionary<Guid, Guid> updatedObjectIds = updatedObjects.Select(o => o.Id).ToUniqueDictionary(id => id);
                foreach(LibrarySubscription subscription in subscriptions.Where(s => !updatedObjectIds.ContainsKey(s.RepositoryObjectId)))
                {
                    subscription.RepositoryObjectExists = false;
                }
            }
        }

        /// <summary>
        /// Returns true only if at least one subscription had this id and every one of them was
        /// removed.
        /// </summary>
        private bool RemoveSubscriptions(Guid repositoryObjectId)
        {
            bool success = false;
            List<LibrarySubscription> subscriptionsToRemove = new List<LibrarySubscription>(subscriptions.Where(s => s.RepositoryObjectId == repositoryObjectId));
            if (subscriptionsToRemove.Any())
            {
                success = true;
                foreach (LibrarySubscription s in subscriptionsToRemove)
                {
                    success &= subscriptions.Remove(s);
                }
            }

            return success;
        }

        #endregion
    }
}
