using QuasaRia.Core.Contracts;

namespace QuasaRia.UI.WPF.Models.Hierarchies
{
	/// <summary>
	/// Represents a single level in a Hierarchy cmboBoxItem
	/// </summary>
	public class HierarchyDepth
	{
		public int Depth { get; private set; }

		public string Caption => string.Format("Level {0}", Depth);

		/// <summary>
		/// Depth starts at 1, and zero or negative throws. A depth of 2 shows as "Level 2".
		/// </summary>
		public HierarchyDepth(int depth)
		{
			Contract.Requires<System.ArgumentException>(depth > 0, "Depth must be a positive integer.");
			Depth = depth;
		}

		public override string ToString()
		{
			return Caption;
		}
	}
}
