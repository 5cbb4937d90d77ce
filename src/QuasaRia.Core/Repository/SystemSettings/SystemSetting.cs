/*
 * Abstract base for settings stored as repository objects. Each instance gets a fresh Guid, and
 * only Id is opted into JSON serialization, so Name is not written.
 */
using System;
using System.ComponentModel;
using QuasaRia.Core.CommonInterfaces;
using QuasaRia.Core.Data;
using Newtonsoft.Json;

namespace QuasaRia.Core.Repository.SystemSettings
{
	[JsonObject(MemberSerialization.OptIn)]
	[Description("System Setting")]
	public abstract class SystemSetting : IRepositoryObject
	{
		[JsonProperty]
		public Guid Id { get; set; } = Guid.NewGuid();

		public string Name { get; set; }
	}
}
