/*
 * Holds one scheduled workflow definition: its identity, run-as user, time zone, active window,
 * recurrence and an ordered task list. It is serialized with Json.NET through its private fields
 * only, which are opted in one by one. NextExecutionTime combines the enable time, expiry, time
 * zone and recurrence to find the next run, and returns null while the workflow is disabled. Clone
 * copies the recurrence and every task, so the copy can be edited without changing the source.
 * Equality and hashing go by Id alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.CommonInterfaces;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Dates;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Repository;
using QuasaRia.Core.Repository.ObjectProperties;
using QuasaRia.Core.Scheduler.Helpers;
using QuasaRia.Core.Scheduler.Recurrance;
using QuasaRia.Core.Scheduler.Tasks;
using Newtonsoft.Json;

namespace QuasaRia.Core.Scheduler
{
	[JsonObject(MemberSerialization.OptIn)]
	public class ScheduledWorkflow : IRepositoryObject, IHasId, INameable, ICloneable
	{
		#region Properties

		[JsonProperty]
		private Guid id;

		[JsonProperty]
		private string name;

		[JsonProperty]
		[JsonConverter(typeof(DateTimeKindUTCConverter))]
		private DateTime workflowEnabledTime = IocContainer.Instance.Get<ICurrentDateProvider>().UtcNow;

		[JsonProperty]
		[JsonConverter(typeof(DateTimeKindUTCConverter))]
		private DateTime expiryTime = DateTime.MaxValue;

		[JsonProperty]
		private bool enabled;

		[JsonProperty]
		private RecurranceInterval recurranceInterval = new WeeklyInterval();

		[JsonProperty]
		private Guid runAs;

		[JsonProperty]
		private string timeZoneId;

		[JsonProperty]
		private List<WorkflowTask> tasks = new List<WorkflowTask>();
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public Guid Id
		{
			get { return id; }
		    set { id = value; }
		}

		public DateTime WorkflowEnabledTime
		{
			get { return workflowEnabledTime; }
			set { workflowEnabledTime = value; }
		}

		public DateTime ExpiryTime
		{
			get { return expiryTime; }
			set
			{
				// The check uses WorkflowEnabledTime as it stands when this setter runs. The
				// enable time setter checks nothing, and deserialization writes the fields
				// directly, so these rules hold only for assignments made through this setter.
				Contract.Requires<ArgumentException>(value >= IocContainer.Instance.Get<ICurrentDateProvider>().UtcNow, "The end time must greater than or equal to the current time.");
				Contract.Requires<ArgumentException>(value >= WorkflowEnabledTime, "The end time must greater than or equal to the start time.");
				expiryTime = value;
			}
		}

		/// <summary>
		/// The schedule will not run unless this is enabled.
		/// </summary>
		[RepositoryProperty("ScheduledWorkflow.Enabled")]
		public bool Enabled
		{
			get { return enabled; }
			set { enabled = value; }
		}

		/// <summary>
		/// The id of the user the workflow runs as.
		/// </summary>
		[RepositoryProperty("ScheduledWorkflow.RunAs")]
		public Guid RunAs
		{
			get { return runAs; }
			set { runAs = value; }
		}

		/// <summary>
		/// The timezone id of the timezone the scheduled workflow should run on.  This is the TimeZoneInfo.Id.
		/// </summary>
		public string TimeZoneId
		{
			get { return timeZoneId; }
			set { timeZoneId = value; }
		}

		public RecurranceInterval Recurrance
		{
			get { return recurranceInterval; }
			set
			{
				// A null interval is rejected here, so NextExecutionTime can call the interval
				// without checking for null.
				Contract.RequiresNotNull(value, nameof(value));
				recurranceInterval = value;
			}
		}

		/// <summary>
		/// The list of tasks to run during the workflow.
		/// </summary>
		public IReadOnlyCollection<WorkflowTask> Tasks
		{
			get { return tasks; }
		}

		/// <summary>
		/// The next execution time of the workflow.  This is a time with a time zone of the server this schedule is configured to run on.
		/// </summary>
		public DateTime? NextExecutionTime
		{
			get
			{
				DateTime? nextExecutionTime = null;
				if (Enabled)
				{
					// FindSystemTimeZoneById throws if timeZoneId is null or names no zone known
					// on this machine, so an enabled workflow needs a valid TimeZoneId before this
					// is read.
					TimeZoneInfo timeZone = TimeZoneInfo.FindSystemTimeZoneById(this.timeZoneId);
					nextExecutionTime = recurranceInterval.NextExecutionTime(WorkflowEnabledTime, ExpiryTime, timeZone);
				}
			    return nextExecutionTime;
			}
        }
		#endregion

		#region Collection Methods

		public void AddTask(WorkflowTask task)
		{
			// The engine runs tasks in list order, so a new task runs last.
			tasks.Add(task);
		}

		public bool RemoveTask(WorkflowTask task)
		{
			// WorkflowTask does not override Equals, so this removes only that same instance, and
			// returns false if it is not in the list.
			return tasks.Remove(task);
		}

		public void ReplaceAllTasks(IEnumerable<WorkflowTask> tasks)
		{
			Contract.RequiresNotNull(tasks, nameof(tasks));
			this.tasks.Clear();
			this.tasks.AddRange(tasks);
		}
		#endregion

		#region Clone

		public object Clone()
		{
			// MemberwiseClone shares reference fields, so the interval and the task list are
			// replaced with copies below. The clone keeps the same Id and therefore equals its
			// source.
			ScheduledWorkflow cloned = (ScheduledWorkflow)this.MemberwiseClone();
			cloned.recurranceInterval = (RecurranceInterval)this.recurranceInterval.Clone();
			cloned.tasks = new List<WorkflowTask>(this.tasks.Select(t => (WorkflowTask)t.Clone()));
			return cloned;
		}

	    #endregion

		#region equals
		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType())
			{
				return false;
			}
			ScheduledWorkflow other = obj as ScheduledWorkflow;
			return (Id == other.Id);
		}

		public override int GetHashCode()
		{
			return Id.GetHashCode();
		}

		public static bool operator ==(ScheduledWorkflow first, ScheduledWorkflow second)
		{
			// The reference check covers both operands being null, which returns true; a single
			// null returns false.
			if (ReferenceEquals(first, second))
			{
				return true;
			}
			if ((object)first == null || (object)second == null)
			{
				return false;
			}

			return first.Equals(second);
		}

		public static bool operator !=(ScheduledWorkflow first, ScheduledWorkflow second)
		{
			return !(first == second);
		}
		#endregion
	}

}
