/*
 * Exception carrying a catalog's validation error messages and optionally its name. Only the
 * error-sequence constructor fills ValidationErrors, and it requires that sequence to be non-null
 * and non-empty. ToString appends each error, then the name, after the standard exception text.
 */
namespace QuasaRia.Core.Catalog
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Linq;
	using System.Runtime.Serialization;
	using System.Security;
	using System.Text;

	using QuasaRia.Core.Contracts;

	[Serializable]
	[SuppressMessage(
		"Microsoft.Security",
		"CA3053:UWPCodeAnalyzers",
		Justification = "I'm not worried about the performance issues here")]
	public class CatalogValidationException : Exception
	{
		public IEnumerable<string> ValidationErrors { get; private set; }

		public string CatalogName { get; set; }

		public CatalogValidationException(IEnumerable<string> validationErrors)
			: base("The catalog has validation errors.")
		{
			Contract.RequiresNotNull(validationErrors, "validationErrors");
			Contract.Requires<ArgumentException>(validationErrors.Any(), "There must be at least one validation error.");

			// The sequence is kept as passed, so a lazy query is enumerated again each time
			// ToString runs.
			this.ValidationErrors = validationErrors;
		}

		public CatalogValidationException()
		{
		}

		public CatalogValidationException(string message)
			: base(message)
		{
		}

		public CatalogValidationException(string message, Exception inner)
			: base(message, inner)
		{
		}

		protected CatalogValidationException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public override string ToString()
		{
			var builder = new StringBuilder(base.ToString());

			if (this.ValidationErrors != null)
			{
				foreach (var item in this.ValidationErrors)
				{
					builder.AppendLine();
					builder.Append(item);
				}
			}

			// Example: errors "Missing id" and "Bad type" with name "a.json" give the base text, a
			// line per error, then a line reading Catalog File Path: a.json. A blank or whitespace
			// name adds nothing.
			if (!string.IsNullOrWhiteSpace(this.CatalogName))
			{
				builder.AppendLine();
				builder.Append("Catalog File Path: " + this.CatalogName);
			}

			return builder.ToString();
		}
	}
}
