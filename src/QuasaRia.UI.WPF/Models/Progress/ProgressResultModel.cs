/*
 * Turns BackgroundWorker completion arguments into a typed result in which at most one of
 * Cancelled, Error or Result is set.
 */
using System;
using System.ComponentModel;

namespace QuasaRia.UI.WPF.Models.Progress
{
	public class ProgressResultModel<T>
	{
		public T Result { get; private set; }

		public bool Cancelled { get; private set; }

		public Exception Error { get; private set; }

		public bool OperationFailed => (Error != null);

		public ProgressResultModel(
			RunWorkerCompletedEventArgs e)
		{
			// Order matters: RunWorkerCompletedEventArgs.Result throws when the work was cancelled
			// or failed. A null result leaves default(T), and a result of another type throws on
			// the cast.
			if (e.Cancelled)
			{
				Cancelled = true;
			}
			else if (e.Error != null)
			{
				Error = e.Error;
			}
			else if (e.Result != null)
			{
				Result = (T)e.Result;
			}
		}
	}
}
