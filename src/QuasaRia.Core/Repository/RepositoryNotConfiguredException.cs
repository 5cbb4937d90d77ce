/*
 * Exception raised when a repository is not configured. The constructor that takes a repository
 * puts the repository's current version and the required version into the message; the other
 * constructors follow the standard exception pattern.
 */
using System;
using System.Runtime.Serialization;
using QuasaRia.Core.Exceptions;

namespace QuasaRia.Core.Repository
{
	[Serializable]
	public class RepositoryNotConfiguredException : QuasaRiaException
	{
		/// <summary>
		/// Reads RepositoryVersion from the given repository before the message is built, so
		/// passing a null repository throws a NullReferenceException instead of creating this
		/// exception.
		/// </summary>
		public RepositoryNotConfiguredException(IQuasaRiaRepository repository) : this($"The repository is not configured.  Version: {repository.RepositoryVersion}, Required repository version: {repository.RequiredRepositoryVersion()}")
		{
		}

		public RepositoryNotConfiguredException() { }
		public RepositoryNotConfiguredException(string message) : base(message) { }
		public RepositoryNotConfiguredException(string message, Exception inner) : base(message, inner) { }
		protected RepositoryNotConfiguredException(
			SerializationInfo info,
			StreamingContext context) : base(info, context) { }
	}
}
