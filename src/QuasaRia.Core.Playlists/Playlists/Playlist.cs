/*
 * Stores a named playlist as an ordered list of PlaylistItem entries, each pairing an item id with
 * an optional benchmark id. JSON serialization is opt-in, so only Id, Name and the private item
 * list are written. Items are added and removed by ItemId. Two relationship properties expose the
 * item ids and the non-empty benchmark ids. Clone copies the item list so the copy can be edited
 * alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using QuasaRia.Core.Contracts;
using QuasaRia.Core.CommonInterfaces;
using QuasaRia.Core.Repository;
using QuasaRia.Core.Repository.Relationships;
using Newtonsoft.Json;
using QuasaRia.Core.Serialization;

namespace QuasaRia.Core.Playlists.Playlists
{
	/// <summary>
	/// A named collection of playlist items.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class Playlist : IRepositoryObject, IHasId, INameable, ICloneable, ICanHaveRepositoryRelationships
	{
		/// <summary>
		/// The private list itself is serialized, which is how items persist even though
		/// PlaylistItems has no setter.
		/// </summary>
		[JsonProperty]
		private List<PlaylistItem> playListItems = new List<PlaylistItem>();

		public Playlist()
		{
		}

		#region Public properties

		[JsonProperty]
		public Guid Id { get; set; } = Guid.NewGuid();

		[JsonProperty]
		public string Name { get; set; }

		/// <summary>
		/// Reports each item's ItemId as a PlaylistItem relationship.
		/// </summary>
		[EnumerableRepositoryRelationship(RelationshipType.PlaylistItem)]
		private IEnumerable<Guid> RelatedPlaylistItemIds => playListItems.Select(p => p.ItemId);

		public IEnumerable<PlaylistItem> PlaylistItems { get { return playListItems; } }

		/// <summary>
		/// Guid.Empty marks an item without a benchmark, so items with benchmarks {B, Empty} yield
		/// only B.
		/// </summary>
		[EnumerableRepositoryRelationship(RelationshipType.PlaylistItemBenchmark)]
		public IEnumerable<Guid> BenchmarkIds => playListItems.Select(pli => pli.BenchmarkId).Where(id => id != Guid.Empty);

		#endregion

		#region Public methods

		public bool AddPlaylistItem(PlaylistItem item)
		{
			Contract.RequiresNotNull(item, nameof(item));
			var result = false;
			// Duplicates are judged by ItemId alone, so an item with an existing ItemId but a
			// different BenchmarkId is refused and false is returned.
			if (playListItems.Any(pli => pli.ItemId == item.ItemId) == false)
			{
				playListItems.Add(item);
				result = true;
			}
			return result;
		}

		public bool RemovePlaylistItem(Guid itemId)
		{
			Contract.RequiresNotEmpty(itemId, "itemId cannot be empty.");
			var result = false;
			// Finds the first entry with that ItemId, and Remove then deletes that exact instance.
			var itemToRemove = playListItems.FirstOrDefault(pli => pli.ItemId == itemId);
			if (itemToRemove != null)
			{
				result = playListItems.Remove(itemToRemove);
			}
			return result;
		}

		public object Clone()
		{
			var p = (Playlist)MemberwiseClone();
			// MemberwiseClone keeps the same Id but would share the list, so it is replaced with
			// cloned items.
			p.playListItems = new List<PlaylistItem>(playListItems.Select(pli => (PlaylistItem)pli.Clone()));
			return p;
		}

	    #endregion
	}

	[JsonObject(MemberSerialization.OptIn)]
	public class PlaylistItem : ICloneable
	{
	    [JsonProperty]
	    public Guid ItemId { get; set; }
	    
	    [JsonProperty]
	    public Guid BenchmarkId { get; set; }

	    public object Clone()
	    {
	        // Both properties are Guid values, so a shallow copy is independent.
	        return this.MemberwiseClone();
	    }
	}
}
