namespace QuasaRia.Core.Exceptions
{
	using System;

	/// <summary>
	/// Exception thrown when an object is edited outside of QuasaRia.
	/// </summary>
	public class ObjectModifiedException : QuasaRiaException
	{
		/// <summary>
		/// Default message used by the parameterless constructor.
		/// </summary>
		public const string ExceptionMessage = "This object has been modified outside of QuasaRia.";

		public ObjectModifiedException()
			: base(ObjectModifiedException.ExceptionMessage) { }

		public ObjectModifiedException(string message)
			: base(message) { }
	}
}
