/*
 * Holds the inputs for fetching the members of one dimension in a named cube. These are the
 * selections in force and a cancellation token, plus options for excluding inactive members,
 * adding dimension security selections and allowing cached reads.
 */
using System.Collections.Generic;
using System.Threading;

using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Selections;

namespace QuasaRia.Core.Olap.Schema
{
	public class GetMembersArgs
	{
		public string CubeUniqueName { get; }
		public Dimension Dimension { get; }
		public IEnumerable<ISelection> Selections { get; }
		public CancellationToken CancellationToken { get; }
		public bool ExcludeInactiveMembers { get; set; }
		/// <summary>
		/// Starts as an empty list and has no setter, so callers add to it in place.
		/// </summary>
		public List<ISelection> DimensionSecuritySelections { get; } = new List<ISelection>();
		public bool AllowReadCache { get; set; } = true;

		/// <summary>
		/// Passes CancellationToken.None, so a lookup built this way cannot be cancelled.
		/// </summary>
		public GetMembersArgs(string cubeUniqueName, Dimension dimension, IEnumerable<ISelection> selections)
			: this(cubeUniqueName, dimension, selections, CancellationToken.None)
		{

		}


		public GetMembersArgs(string cubeUniqueName, Dimension dimension, IEnumerable<ISelection> selections, CancellationToken cancellationToken)
		{
			Contract.RequiresNotNullOrEmpty(cubeUniqueName, "cubeUniqueName");
			Contract.RequiresNotNull(dimension, "dimension");
			Contract.RequiresNotNull(selections, "selections");

			this.CubeUniqueName = cubeUniqueName;
			this.Dimension = dimension;
			// Copies the selections into a new list, so a lazy sequence is enumerated once here
			// and later changes to the caller's collection do not reach these args.
			this.Selections = new List<ISelection>(selections);
			this.CancellationToken = cancellationToken;
		}
	}
}
