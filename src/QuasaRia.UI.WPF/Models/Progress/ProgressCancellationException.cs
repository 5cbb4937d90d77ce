/*
 * An exception type with only a parameterless constructor, so it carries the default message and
 * no inner exception.
 */
using System;

namespace QuasaRia.UI.WPF.Models.Progress
{
	public class ProgressCancellationException : Exception
	{
		public ProgressCancellationException()
			: base()
		{
		}
	}
}
