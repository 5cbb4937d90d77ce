/*
 * Pairs a cube's unique name and caption with its owning module, exposing the module's short code,
 * name, caption and ordinal as pass-through properties for display.
 */
using System.Diagnostics;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Schema.Modules;
using QuasaRia.Core.GenericClasses;

namespace QuasaRia.UI.WPF.Models
{
	[DebuggerDisplay("Module = {" + nameof(ModuleShortCode) + "}, Name = {" + nameof(CubeUniqueName) + "}")]
	public class CubeModel
	{
		private Module module;

		public string ModuleShortCode => module.ShortCode;

		public string ModuleName => module.Name;

		public string ModuleCaption => module.Caption;

		public int ModuleOrdinal => module.Ordinal;

		public string CubeUniqueName { get; private set; }

		public string CubeCaption { get; private set; }

		public string ModuleCubeCaption => ModuleShortCode + ": " + CubeCaption;


		/// <summary>
		/// Every argument is checked, so both captions are always present. ModuleCubeCaption then
		/// reads, for example, "FIN: Sales" for short code "FIN" and caption "Sales".
		/// </summary>
		public CubeModel(
			NameAndCaption cube,
			Module module)
		{
			Contract.RequiresNotNull(cube, nameof(cube));
			Contract.RequiresNotNullOrEmpty(cube.Name, nameof(cube.Name));
			Contract.RequiresNotNullOrEmpty(cube.Caption, nameof(cube.Caption));
			Contract.RequiresNotNull(module, nameof(module));

			this.CubeUniqueName = cube.Name;
			CubeCaption = cube.Caption;
			this.module = module;
		}
	}


}
