/*
 * Base class for every task a scheduled workflow runs. Subclasses implement Execute, while this
 * class holds the serialized Id, description and continue-on-error flag, plus a logger named after
 * the concrete type.
 */
using System;
using QuasaRia.Core.ApiClient;
using QuasaRia.Core.CommonInterfaces;
using QuasaRia.Core.Helpers;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Scheduler.Tasks.TaskResults;
using Newtonsoft.Json;
using Microsoft.Extensions.Logging;
using QuasaRia.Core.Logging;

namespace QuasaRia.Core.Scheduler.Tasks
{
	[JsonObject(MemberSerialization.OptIn)]
	public abstract class WorkflowTask : IHasId, ICloneable
	{
		protected readonly ILogger logger;

		[JsonProperty]
		private Guid id = Guid.NewGuid();

		[JsonProperty]
		protected string description;

		/// <summary>
		/// Written even when false, so the flag is always present in the stored form.
		/// </summary>
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
		private bool continueOnError;
		public abstract TaskResult Execute(WorkflowRunArgs runArgs);

		public Guid Id
		{
			get { return id; }
			set { id = value; }
		}

		/// <summary>
		/// A description of what the task should do when it executes.
		/// </summary>
		public string Description
		{
			get { return description; }
			set { description = value; }
		}

		/// <summary>
		/// If the workflow will continue or stop when this task fails.
		/// </summary>
		public bool ContinueOnError
		{
			get { return continueOnError; }
			set { continueOnError = value; }
		}

		public WorkflowTask()
		{
			// Resolves the logger factory from the global container, so the container must be set
			// up before any task is constructed or deserialized.
			var iocContainer = IocContainer.Instance.Get<ILoggerFactory>();
			logger = iocContainer.CreateLogger(GetType());
		}

		public virtual object Clone()
		{
			// A shallow copy, so the clone keeps the same Id, description and logger.
			return (WorkflowTask)MemberwiseClone();
		}

		protected T GetResponseOrThrowError<T>(QuasaRiaServerApiResult<T> apiResult)
		{
			if (apiResult.ResultOk == false)
			{
				string message = apiResult.GetErrorMessage("The QuasaRia Api returned an error");
				logger.LogError(message);
				throw new InvalidOperationException(message);
			}
			return apiResult.Result;
		}
	}
}
