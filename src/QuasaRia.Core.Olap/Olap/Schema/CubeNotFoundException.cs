/*
 * Exception for a report whose cube is missing from the catalog. The parameterless constructor
 * supplies a default message that says to delete the report if the cube was removed on purpose.
 */
using System;
using System.Runtime.Serialization;

namespace QuasaRia.Core.Olap.Schema
{
	[Serializable]
	public class CubeNotFoundException : Exception
	{
		/// <summary>
		/// No constructor sets this, so it stays null unless assigned after construction.
		/// </summary>
		public string CubeName
		{
			get;
			set;
		}

		public CubeNotFoundException()
			: this("A cube required for a report was not found in the catalog.  If the cube was deliberately removed from the catalog then this report should be deleted.")
		{
		}

		public CubeNotFoundException(string message)
			: base(message)
		{
		}

		public CubeNotFoundException(string message, Exception inner)
			: base(message, inner)
		{
		}

		protected CubeNotFoundException(
		  SerializationInfo info,
		  StreamingContext context)
			: base(info, context)
		{
		}
	}
}
