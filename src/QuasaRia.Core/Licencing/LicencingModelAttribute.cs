/*
 * Tags a field, at most once, with a LicencingModel that reflection can read back.
 */
using System;
namespace QuasaRia.Core.Licencing
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	public class LicencingModelAttribute : Attribute
	{
		public LicencingModel LicencingModel { get; set; }

		public LicencingModelAttribute(LicencingModel model)
		{
			LicencingModel = model;
		}
	}
}
