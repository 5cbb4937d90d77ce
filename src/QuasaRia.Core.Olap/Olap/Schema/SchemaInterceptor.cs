/*
 * Routes schema queries across several ERP schema providers, each keyed by a connection member,
 * plus planning providers registered under the same keys, and either picks one result or merges
 * them. Most public lookups follow the same steps: build an event-args object, run its Before
 * queue (a handler that sets Handled skips the providers), query the providers chosen by
 * ActiveSchemas, then run the After queue. Each provider call goes through ExecuteSafely, so
 * data-source failures are collected in the args instead of being thrown at once. Requests for the
 * connection dimension are answered from a local copy. If a lookup ends with no result but with
 * collected failures, it throws SchemaInterceptorException; the member lookups also log the
 * failures.
 */
using Microsoft.Extensions.Logging;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using QuasaRia.Core.Catalog;
using QuasaRia.Core.Collections;
using QuasaRia.Core.Collections.Dictionaries;
using QuasaRia.Core.CommonInterfaces.Schema;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Events;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.GenericClasses;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Olap.Elements.Cubes;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Connections;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Connections;
using QuasaRia.Core.Olap.Elements.Members.Data.Values;
using QuasaRia.Core.Olap.Schema;
using QuasaRia.Core.Olap.Schema.DataDictionary;
using QuasaRia.Core.Olap.Schema.EventArgs;
using QuasaRia.Core.Olap.Schema.Modules;
using QuasaRia.Core.Olap.Selections;

namespace QuasaRia.Core.Olap.Schema
{
	public class SchemaInterceptor : ISchemaProvider
	{
		/// <summary>
		/// Lists one member per connection; lookups on this dimension are answered here, without
		/// querying any provider.
		/// </summary>
		protected ConnectionDimension connectionDimension;
		/// <summary>
		/// Primary providers, keyed by connection member; the constructor rejects an empty
		/// collection.
		/// </summary>
		protected Dictionary<ConnectionMember, ISchemaProvider> erpSchemas = new Dictionary<ConnectionMember, ISchemaProvider>();
		/// <summary>
		/// Keyed by the same connection members as erpSchemas; ActiveSchemas consults a planning
		/// provider only when the ERP provider with the same key was chosen.
		/// </summary>
		protected Dictionary<ConnectionMember, ISchemaProvider> planningSchemas = new Dictionary<ConnectionMember, ISchemaProvider>();

		/// <summary>
		/// Every Before queue runs before any provider is queried, and a handler that sets Handled
		/// skips both the providers and the matching After queue.
		/// </summary>
		public PriorityEventHandlerQueue<GetDimensionEventArgs> BeforeGetDimension { get; } = new PriorityEventHandlerQueue<GetDimensionEventArgs>();
		public PriorityEventHandlerQueue<GetDimensionEventArgs> AfterGetDimension { get; } = new PriorityEventHandlerQueue<GetDimensionEventArgs>();

		public PriorityEventHandlerQueue<GetMemberEventArgs> BeforeGetMember { get; } = new PriorityEventHandlerQueue<GetMemberEventArgs>();
		public PriorityEventHandlerQueue<GetMemberEventArgs> AfterGetMember { get; } = new PriorityEventHandlerQueue<GetMemberEventArgs>();

		public PriorityEventHandlerQueue<GetMemberByCodeEventArgs> BeforeGetMemberByCode { get; } = new PriorityEventHandlerQueue<GetMemberByCodeEventArgs>();
		public PriorityEventHandlerQueue<GetMemberByCodeEventArgs> AfterGetMemberByCode { get; } = new PriorityEventHandlerQueue<GetMemberByCodeEventArgs>();

		public PriorityEventHandlerQueue<GetRelatedDimensionsEventArgs> BeforeGetRelatedDimensions { get; } = new PriorityEventHandlerQueue<GetRelatedDimensionsEventArgs>();
		public PriorityEventHandlerQueue<GetRelatedDimensionsEventArgs> AfterGetRelatedDimensions { get; } = new PriorityEventHandlerQueue<GetRelatedDimensionsEventArgs>();

		public PriorityEventHandlerQueue<GetDimensionsEventArgs> BeforeGetDimensions { get; } = new PriorityEventHandlerQueue<GetDimensionsEventArgs>();
		public PriorityEventHandlerQueue<GetDimensionsEventArgs> AfterGetDimensions { get; } = new PriorityEventHandlerQueue<GetDimensionsEventArgs>();

		/// <summary>
		/// Only a Before queue exists here, and GetDataDictionaryInfo never checks Handled.
		/// </summary>
		public PriorityEventHandlerQueue<GetDataDictionaryInfoEventArgs> BeforeGetDataDictionaryInfo { get; } = new PriorityEventHandlerQueue<GetDataDictionaryInfoEventArgs>();

		public PriorityEventHandlerQueue<GetCubesByModuleArgs> BeforeGetCubesByModule { get; } = new PriorityEventHandlerQueue<GetCubesByModuleArgs>();
		public PriorityEventHandlerQueue<GetCubesByModuleArgs> AfterGetCubesByModule { get; } = new PriorityEventHandlerQueue<GetCubesByModuleArgs>();

		public PriorityEventHandlerQueue<GetCubeEventArgs> BeforeGetCube { get; } = new PriorityEventHandlerQueue<GetCubeEventArgs>();
		public PriorityEventHandlerQueue<GetCubeEventArgs> AfterGetCube { get; } = new PriorityEventHandlerQueue<GetCubeEventArgs>();

		public PriorityEventHandlerQueue<GetMembersEventArgs> BeforeGetMembers { get; } = new PriorityEventHandlerQueue<GetMembersEventArgs>();
		public PriorityEventHandlerQueue<GetMembersEventArgs> AfterGetMembers { get; } = new PriorityEventHandlerQueue<GetMembersEventArgs>();

		/// <summary>
		/// GetFilterDimensions has no After queue.
		/// </summary>
		public PriorityEventHandlerQueue<GetFilterDimensionsEventArgs> BeforeGetFilterDimensions { get; } = new PriorityEventHandlerQueue<GetFilterDimensionsEventArgs>();

		/// <summary>
		/// Counts the GetMembers calls currently querying providers; it is changed only through
		/// Interlocked and is read only to log a warning when calls overlap.
		/// </summary>
		private int gettingMembersCount = 0;
		public SchemaInterceptor(Dictionary<ConnectionMember, ISchemaProvider> erpSchemas, Dictionary<ConnectionMember, ISchemaProvider> planningSchemas, ConnectionDimension connectionDimension)
		{
			Contract.RequiresNotNull(erpSchemas, nameof(erpSchemas));
			Contract.Requires<ArgumentException>(erpSchemas.Any(), "There must be at least one schema in the collection.");
			Contract.RequiresNotNull(planningSchemas, nameof(planningSchemas));
			Contract.RequiresNotNull(connectionDimension, nameof(connectionDimension));

			this.connectionDimension = (ConnectionDimension)connectionDimension.Clone();

			// Entries are copied into the fields' own dictionaries, so adding or removing entries
			// in the caller's dictionaries later does not change which providers are used.
			erpSchemas.ForEach(kvp => this.erpSchemas[kvp.Key] = kvp.Value);
			planningSchemas.ForEach(kvp => this.planningSchemas[kvp.Key] = kvp.Value);
		}

		/// <summary>
		/// Like the other single-result lookups: the first ERP schema's identifier that is set.
		/// </summary>
		public ISchemaIdentifier SchemaIdentifier => erpSchemas.Values.Select(schema => schema.SchemaIdentifier).FirstOrDefault(identifier => identifier != null);

		public string ConnectionName => throw new NotImplementedException("There are multiple connections in a SchemaInterceptor so this property cannot be used.");

		public string DataSourceName => throw new NotImplementedException("There are multiple connections in a SchemaInterceptor so this property cannot be used.");

		/// <summary>
		/// True only when every ERP provider allows it; planning providers are not asked.
		/// </summary>
		public bool AllowWildcardWithNumericType => erpSchemas.Values.All(schema => schema.AllowWildcardWithNumericType);

		public bool IsPlanningSchemaProvider => false;

		/// <summary>
		/// Like SchemaIdentifier: the first ERP schema's catalog provider that is set.
		/// </summary>
		public Core.Catalog.ICatalogProvider CatalogProvider => erpSchemas.Values.Select(schema => schema.CatalogProvider).FirstOrDefault(provider => provider != null);



		/// <summary>
		/// Returns the first non-null result in ActiveSchemas order, with ERP providers before
		/// planning ones. Unlike the overload with a cube name, this one has no shortcut for the
		/// connection dimension.
		/// </summary>
		public Dimension GetDimension(string uniqueName)
		{
			var args = new GetDimensionEventArgs
			{
				CubeUniqueName = string.Empty,
				DimensionUniqueName = uniqueName
			};
			BeforeGetDimension.Invoke(this, args);

			if (!args.Handled)
			{
				foreach (ISchemaProvider schema in ActiveSchemas(args))
				{
					// A failure captured by ExecuteSafely leaves Result null, so the loop moves on
					// to the next provider.
					ExecuteSafely(args, schema.DataSourceName, () => args.Result = schema.GetDimension(uniqueName));

					if (args.Result != null)
						break;
				}

				AfterGetDimension.Invoke(this, args);
			}

			// Failures from providers tried before a successful one are dropped silently. A null
			// result with no failures is returned as null.
			if (args.Result == null && args.HasDataSourceExceptions)
				throw new SchemaInterceptorException(args.DataSourceExceptions);

			return args.Result;
		}

		public Dimension GetDimension(string cubeUniqueName, string uniqueName)
		{
			var args = new GetDimensionEventArgs
			{
				CubeUniqueName = cubeUniqueName,
				DimensionUniqueName = uniqueName
			};
			BeforeGetDimension.Invoke(this, args);

			if (!args.Handled)
			{
				// The connection dimension is answered with a fresh clone and no provider is
				// asked; the After queue still runs.
				if (uniqueName == this.connectionDimension.UniqueName)
				{
					args.Result = (ConnectionDimension)this.connectionDimension.Clone();
				}
				else
				{
					foreach (ISchemaProvider schema in ActiveSchemas(args))
					{
						ExecuteSafely(args, schema.DataSourceName, () => args.Result = schema.GetDimension(cubeUniqueName, uniqueName));

						if (args.Result != null)
							break;
					}
				}

				AfterGetDimension.Invoke(this, args);
			}

			if (args.Result == null && args.HasDataSourceExceptions)
				throw new SchemaInterceptorException(args.DataSourceExceptions);

			return args.Result;
		}

		public IEnumerable<Dimension> GetDimensions(string cubeUniqueName)
		{
			var args = new GetDimensionsEventArgs { CubeUniqueName = cubeUniqueName };
			BeforeGetDimensions.Invoke(this, args);

			if (!args.Handled)
			{
				HashSet<Dimension> result = new HashSet<Dimension>();
				// GroupBy keeps first-appearance order, and ActiveSchemas lists ERP providers
				// first, so ERP providers are tried before planning ones. Within each group the
				// loop stops at the first provider that adds anything, but the result set is
				// shared. Once the ERP group has found something, only the first planning provider
				// is added. Example: ERP A gives nothing, ERP B gives {X}, planning P1 gives {Y}
				// and P2 gives {Z}; the result is {X, Y}.
				foreach (var group in ActiveSchemas(args).GroupBy(s => s.IsPlanningSchemaProvider))
				{
					foreach (ISchemaProvider schema in group)
					{
						ExecuteSafely(args, schema.DataSourceName, () => schema.GetDimensions(cubeUniqueName).ForEach(dimension => result.Add(dimension)));

						if (result.Any())
							break;
					}
				}

				// The HashSet drops duplicates according to Dimension's equality before the
				// results reach the args.
				args.Result.AddRange(result);

				AfterGetDimensions.Invoke(this, args);
			}

			if (args.Result.Any() == false && args.HasDataSourceExceptions)
				throw new SchemaInterceptorException(args.DataSourceExceptions);

			return args.Result;
		}

		/// <summary>
		/// Runs the BeforeGetDimensions queue so its handlers can affect which providers are
		/// chosen, but Handled and Result are ignored and no After queue runs. Provider calls are
		/// not wrapped in ExecuteSafely, so a provider exception reaches the caller.
		/// </summary>
		public MeasuresDimension GetMeasuresDimension(string cubeUniqueName)
		{
			var args = new GetDimensionsEventArgs { CubeUniqueName = cubeUniqueName };
			BeforeGetDimensions.Invoke(this, args);

			return ActiveSchemas(args).FirstNonDefaultResult(s => s.GetMeasuresDimension(cubeUniqueName));
		}

		/// <summary>
		/// Merges the fields from every active provider under each unique name. The args carry no
		/// cube or dimension, Handled is not checked, and collected failures are neither thrown nor
		/// logged.
		/// </summary>
		public MultiValueDictionary<string, Field> GetDataDictionaryInfo(Dimension dimension, string cubeUniqueName)
		{
			var args = new GetDataDictionaryInfoEventArgs();
			BeforeGetDataDictionaryInfo.Invoke(this, args);

			foreach (ISchemaProvider schema in ActiveSchemas(args))
			{
				ExecuteSafely(args, schema.DataSourceName, () =>
					{
						MultiValueDictionary<string, Field> resultFromSchema = schema.GetDataDictionaryInfo(dimension, cubeUniqueName);
						foreach (string uniqueName in resultFromSchema.Keys)
						{
							foreach (Field field in resultFromSchema[uniqueName])
							{
								args.Result.Add(uniqueName, field);
							}
						}
					});
			}

			return args.Result;
		}

		/// <summary>
		/// Unlike the single-result lookups, this queries every active provider and appends all of
		/// their module/cube pairs.
		/// </summary>
		public MultiValueDictionary<Module, NameAndCaption> GetCubesByModule()
		{
			var args = new GetCubesByModuleArgs();
			BeforeGetCubesByModule.Invoke(this, args);

			if (!args.Handled)
			{
				foreach (ISchemaProvider schema in ActiveSchemas(args))
				{
					ExecuteSafely(args, schema.DataSourceName, () =>
						{
							MultiValueDictionary<Module, NameAndCaption> resultFromSchema = schema.GetCubesByModule();
							foreach (Module module in resultFromSchema.Keys)
							{
								foreach (NameAndCaption nameAndCaption in resultFromSchema[module])
								{
									args.Result.Add(module, nameAndCaption);
								}
							}
						});
				}

				AfterGetCubesByModule.Invoke(this, args);
			}

			// Throws only when no module was found at all and at least one provider failed.
			if (args.Result.Keys.Any() == false && args.HasDataSourceExceptions)
				throw new SchemaInterceptorException(args.DataSourceExceptions);

			return args.Result;
		}

		/// <summary>
		/// Follows the same first-non-null pattern as GetDimension.
		/// </summary>
		public Cube GetCube(string cubeUniqueName)
		{
			var args = new GetCubeEventArgs { CubeUniqueName = cubeUniqueName };
			BeforeGetCube.Invoke(this, args);

			if (!args.Handled)
			{
				foreach (ISchemaProvider schema in ActiveSchemas(args))
				{
					ExecuteSafely(args, schema.DataSourceName, () => args.Result = schema.GetCube(cubeUniqueName));

					if (args.Result != null)
						break;
				}

				AfterGetCube.Invoke(this, args);
			}

			if (args.Result == null && args.HasDataSourceExceptions)
				throw new SchemaInterceptorException(args.DataSourceExceptions);

			return args.Result;
		}

		/// <summary>
		/// Uses the same ERP-then-planning grouping as GetDimensions, with a shared result set.
		/// </summary>
		public IEnumerable<DataDimension> GetFilterDimensions(DataDimension dataDimension, string cubeUniqueName)
		{
			var args = new GetFilterDimensionsEventArgs { CubeUniqueName = cubeUniqueName, Dimension = dataDimension };
			BeforeGetFilterDimensions.Invoke(this, args);
			if (!args.Handled)
			{
				HashSet<DataDimension> result = new HashSet<DataDimension>();

				foreach (var group in ActiveSchemas(args).GroupBy(s => s.IsPlanningSchemaProvider))
				{
					foreach (ISchemaProvider schema in group)
					{
						ExecuteSafely(args, schema.DataSourceName, () => schema.GetFilterDimensions(dataDimension, cubeUniqueName).ForEach(dimension => result.Add(dimension)));

						if (result.Any())
							break;
					}
				}

				args.Result.AddRange(result);
			}

			if (!args.Result.Any() && args.HasDataSourceExceptions)
				throw new SchemaInterceptorException(args.DataSourceExceptions);

			return args.Result;
		}

		/// <summary>
		/// A member of the connection dimension is recognised by mapping its unique name to a
		/// dimension unique name; its name part is then looked up locally. This method never throws
		/// for collected failures: they are logged and null may be returned.
		/// </summary>
		public Member GetMember(string cubeUniqueName, string memberUniqueName, bool canCreateNonDataSourceMember)
		{
			var args = new GetMemberEventArgs
			{
				CubeUniqueName = cubeUniqueName,
				MemberUniqueName = memberUniqueName
			};
			BeforeGetMember.Invoke(this, args);

			if (!args.Handled)
			{
				if (NameUtils.ToDimensionUniqueName(memberUniqueName) == this.connectionDimension.UniqueName)
				{
					string name = NameUtils.ToName(memberUniqueName);
					args.Result = this.connectionDimension.GetMember(name);
				}
				else
				{
					foreach (ISchemaProvider schema in ActiveSchemas(args))
					{
						ExecuteSafely(args, schema.DataSourceName, () => args.Result = schema.GetMember(cubeUniqueName, memberUniqueName, canCreateNonDataSourceMember));

						if (args.Result != null)
							break;
					}
				}

				AfterGetMember.Invoke(this, args);
			}

			// Runs even when a result was found, so failures from providers tried earlier are
			// still logged.
			LogDatabaseExceptions(args);
			return args.Result;
		}

		public Member GetMemberByCode(string cubeUniqueName, Dimension dimension, Variant codeValue, bool canCreateNonDataSourceMember)
		{
			var args = new GetMemberByCodeEventArgs
			{
				CubeUniqueName = cubeUniqueName,
				Dimension = dimension,
				CodeValue = codeValue,
				CanCreateNonDatabaseMember = canCreateNonDataSourceMember
			};
			BeforeGetMemberByCode.Invoke(this, args);

			if (!args.Handled)
			{
				// Here the connection dimension is recognised by its type rather than by its
				// unique name, and the code value is looked up on the local copy.
				if (dimension is ConnectionDimension)
				{
					args.Result = this.connectionDimension.GetMember(codeValue);
				}
				else
				{
					foreach (ISchemaProvider schema in ActiveSchemas(args))
					{
						ExecuteSafely(args, schema.DataSourceName, () => args.Result = schema.GetMemberByCode(cubeUniqueName, dimension, codeValue, canCreateNonDataSourceMember));

						if (args.Result != null)
							break;
					}
				}

				AfterGetMemberByCode.Invoke(this, args);
			}

			LogDatabaseExceptions(args);
			return args.Result;
		}

		public IEnumerable<Member> GetMembers(GetMembersArgs param)
		{
			var args = new GetMembersEventArgs
			{
				CubeUniqueName = param.CubeUniqueName,
				Element = param.Dimension
			};
			// Copies the caller's selections so Before handlers see them.
			args.Selections.AddRange(param.Selections);

			BeforeGetMembers.Invoke(this, args);

			// Security selections that Before handlers add are written back into the caller's
			// param, which is then passed to every provider. This happens even when a handler set
			// Handled.
			param.DimensionSecuritySelections.AddRange(args.DimensionSecuritySelections);

			if (!args.Handled)
			{
				// Filters the local connection members by the connection selection: no selection
				// or an empty one returns all members, Negate removes the selected ones, and
				// otherwise only selected members are kept. Example: members {A, B, C} with {B}
				// selected and negated give {A, C}.
				if (param.Dimension is ConnectionDimension)
				{
					var selection = SelectionHelpers.ConnectionSelection(param.Selections);
					if (selection == null || selection.IsEmpty)
						args.Result.AddRange(connectionDimension.Members);
					else if (selection.Negate)
						args.Result.AddRange(connectionDimension.Members.Except(selection.SelectedMembers));
					else
						args.Result.AddRange(connectionDimension.Members.Intersect(selection.SelectedMembers));
				}
				else if (param.Dimension is WhitespaceDimension)
					args.Result.Add(WhitespaceMember.Get(param.Dimension));
				else
				{
					try
					{
						// The increment is paired with the decrement in finally, so an exception
						// cannot leave the count raised.
						if (Interlocked.Increment(ref gettingMembersCount) > 1)
							IocContainer.Instance.Get<ILogger<SchemaInterceptor>>().LogWarning("Diagnostic: SchemaInterceptor is getting members more than once at the same time.");

						var membersBag = new ConcurrentBag<Member>();
						var schemas = ActiveSchemas(args);

						// ERP providers run in parallel and add to a ConcurrentBag; the order of
						// the members that come back is unspecified.
						Parallel.ForEach(schemas.Where(s => !s.IsPlanningSchemaProvider), schema =>
							{
								ExecuteSafely(args, schema.DataSourceName, () =>
								{
									foreach (Member m in schema.GetMembers(param))
										membersBag.Add(m);
								});
							});

						HashSet<Member> membersToReturn = new HashSet<Member>(membersBag);

						membersBag = new ConcurrentBag<Member>();
						// Planning providers run only after every ERP call has finished, in a
						// second parallel pass with a fresh bag.
						Parallel.ForEach(schemas.Where(s => s.IsPlanningSchemaProvider), schema =>
							{
								ExecuteSafely(args, schema.DataSourceName, () =>
								{
									foreach (Member m in schema.GetMembers(param))
										membersBag.Add(m);
								});
							});

						// UnionWith keeps existing elements, so a planning member equal to an ERP
						// member does not replace it or appear twice.
						membersToReturn.UnionWith(membersBag);
						args.Result.AddRange(membersToReturn);
					}
					finally
					{
						Interlocked.Decrement(ref gettingMembersCount);
					}
				}

				AfterGetMembers.Invoke(this, args);
			}

			LogDatabaseExceptions(args);

			// An empty result with failures is both logged above and thrown here.
			if (args.Result.Any() == false && args.HasDataSourceExceptions)
				throw new SchemaInterceptorException(args.DataSourceExceptions);

			return args.Result;
		}

		/// <summary>
		/// Only ERP providers are cleared; planning providers' caches are not touched.
		/// </summary>
		public void ClearMemberCache()
		{
			foreach (ISchemaProvider schema in erpSchemas.Values)
			{
				schema.ClearMemberCache();
			}
		}

		/// <summary>
		/// Asks every ERP provider regardless of IsActive and without ExecuteSafely, so one failing
		/// provider fails the whole call; modules are collected into a UniqueList keyed on Name.
		/// </summary>
		public IEnumerable<Module> GetAllModules()
		{
			UniqueList<Module> modules = new UniqueList<Module>(m => m.Name);
			foreach (KeyValuePair<ConnectionMember, ISchemaProvider> kvp in erpSchemas)
			{
				modules.AddRange(kvp.Value.GetAllModules());
			}
			return modules;
		}


		public IEnumerable<Dimension> GetRelatedDimensions(string cubeUniqueName, string dimUniqueName)
		{
			var args = new GetRelatedDimensionsEventArgs
			{
				CubeUniqueName = cubeUniqueName,
				DimensionUniqueName = dimUniqueName
			};
			BeforeGetRelatedDimensions.Invoke(this, args);

			if (!args.Handled)
			{
				if (dimUniqueName == this.connectionDimension.UniqueName)
				{
					// The connection dimension is given an empty list of related dimensions.
					args.Result = new UniqueList<Dimension>();
				}
				else
				{
					var schemas = ActiveSchemas(args);
					HashSet<Dimension> result = new HashSet<Dimension>();
					foreach (var group in schemas.GroupBy(s => s.IsPlanningSchemaProvider))
					{
						foreach (ISchemaProvider schema in group)
						{
							ExecuteSafely(args, schema.DataSourceName, () => schema.GetRelatedDimensions(cubeUniqueName, dimUniqueName).ForEach(dimension => result.Add(dimension)));

							if (result.Any())
								break;
						}
					}
					args.Result.AddRange(result);
				}
				
				AfterGetRelatedDimensions.Invoke(this, args);
			}

			if (args.Result.Any() == false && args.HasDataSourceExceptions)
				throw new SchemaInterceptorException(args.DataSourceExceptions);

			return args.Result;
		}

		public void UseDataDictionaryProvider(IDataDictionaryProvider dataDictionaryProvider)
		{
			throw new NotImplementedException("This shouldn't be called, only the individual schemas should have a dataDictionaryProvider");
		}

		/// <summary>Used in QuasaRia Server only.</summary>
		public IEnumerable<Member> GetMembers(Dimension dimension)
		{
			throw new NotImplementedException("Only for use when editing Dimension Security in QuasaRia Server");
		}




		/// <summary>
		/// Because this throws, placing an interceptor inside another interceptor's provider
		/// dictionaries would make ActiveSchemas throw.
		/// </summary>
		public bool IsActive(SchemaInterceptorEventArgs args)
		{
			throw new InvalidOperationException("Can't ask SchemaInterceptor if it's active, only the individual schema providers within it.");
		}

		/// <summary>
		/// Appends every Before and After handler from a previous interceptor to this one's queues.
		/// Each queue property needs a matching line here, or its handlers are lost when the
		/// subscriptions are carried over.
		/// </summary>
		internal void AddSubscriptions(SchemaInterceptor oldSchemaInterceptor)
		{
			Contract.RequiresNotNull(oldSchemaInterceptor, nameof(oldSchemaInterceptor));

			this.BeforeGetDimension.AddRange(oldSchemaInterceptor.BeforeGetDimension);
			this.AfterGetDimension.AddRange(oldSchemaInterceptor.AfterGetDimension);

			this.BeforeGetMember.AddRange(oldSchemaInterceptor.BeforeGetMember);
			this.AfterGetMember.AddRange(oldSchemaInterceptor.AfterGetMember);

			this.BeforeGetMemberByCode.AddRange(oldSchemaInterceptor.BeforeGetMemberByCode);
			this.AfterGetMemberByCode.AddRange(oldSchemaInterceptor.AfterGetMemberByCode);

			this.BeforeGetRelatedDimensions.AddRange(oldSchemaInterceptor.BeforeGetRelatedDimensions);
			this.AfterGetRelatedDimensions.AddRange(oldSchemaInterceptor.AfterGetRelatedDimensions);

			this.BeforeGetDimensions.AddRange(oldSchemaInterceptor.BeforeGetDimensions);
			this.AfterGetDimensions.AddRange(oldSchemaInterceptor.AfterGetDimensions);

			this.BeforeGetDataDictionaryInfo.AddRange(oldSchemaInterceptor.BeforeGetDataDictionaryInfo);
			
			this.BeforeGetCubesByModule.AddRange(oldSchemaInterceptor.BeforeGetCubesByModule);
			this.AfterGetCubesByModule.AddRange(oldSchemaInterceptor.AfterGetCubesByModule);

			this.BeforeGetCube.AddRange(oldSchemaInterceptor.BeforeGetCube);
			this.AfterGetCube.AddRange(oldSchemaInterceptor.AfterGetCube);

			this.BeforeGetMembers.AddRange(oldSchemaInterceptor.BeforeGetMembers);
			this.AfterGetMembers.AddRange(oldSchemaInterceptor.AfterGetMembers);

			this.BeforeGetFilterDimensions.AddRange(oldSchemaInterceptor.BeforeGetFilterDimensions);
		}

		/// <summary>
		/// When the args name connections, only those with an ERP provider that reports active are
		/// used, in the given order, and unknown connections are ignored. Otherwise every active
		/// ERP provider is used in dictionary order. Planning providers are appended after all ERP
		/// ones. Example: selected {C1, C2}, C2's ERP provider inactive, and planning providers for
		/// both give [ERP C1, planning C1].
		/// </summary>
		private List<ISchemaProvider> ActiveSchemas(SchemaInterceptorEventArgs args)
		{
			List<ISchemaProvider> activeSchemas = new List<ISchemaProvider>();
			List<ConnectionMember> selectedMembers = new List<ConnectionMember>();
			if (args.SelectedConnections.Any())
			{
				foreach (var selectedMember in args.SelectedConnections)
				{
					ISchemaProvider schemaProvider;
					if (erpSchemas.TryGetValue(selectedMember, out schemaProvider)
						&& schemaProvider.IsActive(args))
					{
						activeSchemas.Add(schemaProvider);
						selectedMembers.Add(selectedMember);
					}
				}
			}
			else
			{
				// The Where query is deferred and enumerated twice below, so IsActive is called
				// twice for each ERP provider.
				var activeKVPs = erpSchemas.Where(s => s.Value.IsActive(args));
				activeSchemas.AddRange(activeKVPs.Select(s => s.Value));
				selectedMembers = activeKVPs.Select(s => s.Key).ToList();
			}

			// Only include planning schemas if the members we want are in an active schema.  Otherwise if include planning schemas for anything not in an active
			// schema, then planning schemas get included in all unasked for data sources
			if (args.IncludePlanningSchemas)
			{
				foreach (var selectedMember in selectedMembers)
				{
					ISchemaProvider schemaProvider;
					if (planningSchemas.TryGetValue(selectedMember, out schemaProvider)
						&& schemaProvider.IsActive(args))
					{
						activeSchemas.Add(schemaProvider);
					}
				}
			}

			return activeSchemas;
		}

		/// <summary>
		/// Logs the unique collected failures at error level, capping them at the first 10 after an
		/// info line when there are more.
		/// </summary>
		static void LogDatabaseExceptions(SchemaInterceptorEventArgs args)
		{
			if (args.HasDataSourceExceptions)
			{
				IOldLogger logger = IocContainer.Instance.Get<IOldLogger>();
				ICollection<DataSourceException> exceptions = args.UniqueDataSourceExceptions;

				if (exceptions.Count > 10)
				{
					logger.Info<SchemaInterceptor>("Logging an unusually high number of errors. Only logging the first 10.");
					exceptions = exceptions.Take(10).ToList();
				}
				foreach (DataSourceException exception in exceptions)
				{
					logger.Error<SchemaInterceptor>(exception.Message, exception);
				}
			}
		}

		/// <summary>
		/// Runs one provider call, records known failures in args as DataSourceExceptions tagged
		/// with the given name (callers pass the provider's DataSourceName), and lets other
		/// exception types escape. SelectionMemberInvalidTypeException is ignored entirely.
		/// </summary>
		private void ExecuteSafely(SchemaInterceptorEventArgs args, string connectionName, Action action)
		{
			try
			{
				action();
			}
			catch (SelectionMemberInvalidTypeException) // Swallow this exception. Consider this dimension and moving on to the next.
			{
			}
			catch (CatalogException ae)
			{
				args.DataSourceExceptions.Add(new DataSourceException(ae.Message, connectionName, ae));
			}
			catch (DataSourceException ex) // Catch all Erp errors and add them to the collection
			{
				args.DataSourceExceptions.Add(ex);
			}
			catch (DbException ex) // This shouldn't occur, but just in case we do get a non Erp exception, lets swallow it here so that we know all data sources are hit.
			{
				args.DataSourceExceptions.Add(new DataSourceException(ex.Message, connectionName, ex));
			}
			catch (AggregateException ae)
			{
				// If any inner exception is a TaskCanceledException, every inner exception is
				// dropped; otherwise each is recorded, and any that is not a DataSourceException
				// is wrapped in one.
				if (!ae.InnerExceptions.OfType<TaskCanceledException>().Any())
				{
					foreach (Exception innerEx in ae.InnerExceptions)
					{
						DataSourceException ds = innerEx as DataSourceException;
						if (ds != null)
							args.DataSourceExceptions.Add(ds);
						else
							args.DataSourceExceptions.Add(new DataSourceException(innerEx.Message, connectionName, innerEx));
					}
				}
			}
		}

	}
}
