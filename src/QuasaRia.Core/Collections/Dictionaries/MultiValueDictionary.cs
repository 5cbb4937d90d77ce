namespace QuasaRia.Core.Collections.Dictionaries
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// A replacement for Multimap that allows you to get, retrieve, and remove values
	/// from keys efficiently and with a .Net 4.0 (and generic) style interface
	/// </summary>
	public class MultiValueDictionary<TKey, TValue>
	{
		/// <summary>
		/// Each key maps to values indexed by their unique key. Adding a value with an existing
		/// unique key replaces it instead of duplicating it.
		/// </summary>
		private Dictionary<TKey, Dictionary<object, TValue>> data;

		public Func<TValue, object> ValueUniqueKeyFunction { get; private set; }

		public MultiValueDictionary(Func<TValue, object> valueUniqueKeyFunction) : this()
		{
			this.ValueUniqueKeyFunction = valueUniqueKeyFunction;
		}

		public MultiValueDictionary(MultiValueDictionary<TKey, TValue> source) : this()
		{
			this.ValueUniqueKeyFunction = source.ValueUniqueKeyFunction;
			foreach (var pair in source.data)
			{
				// Copies the inner dictionaries, but not the values themselves.
				this.data[pair.Key] = new Dictionary<object, TValue>(pair.Value);
			}
		}

		public MultiValueDictionary()
		{
			this.data = new Dictionary<TKey, Dictionary<object, TValue>>();
		}

		/// <summary>
		/// Returns the keys in this dictionary
		/// </summary>
		public IEnumerable<TKey> Keys
		{
			get
			{
				return this.data.Keys;
			}
		}

		/// <summary>
		/// Returns enumerations of arrays rather than individual values
		/// </summary>
		public IEnumerable<IEnumerable<TValue>> Values
		{
			get
			{
				return this.data.Values.Select(v => v.Values);
			}
		}

		/// <summary>
		/// Returns an empty array if the key doesn't exist
		/// Adds passed values to those already in the dictionary for the given key
		/// </summary>
		public IEnumerable<TValue> this[TKey key]
		{
			get
			{
				Dictionary<object, TValue> values;
				if (this.data.TryGetValue(key, out values))
				{
					return values.Values;
				}

				return Enumerable.Empty<TValue>();
			}

			// The setter adds to the existing values instead of replacing them.
			set
			{
				foreach (var v in value)
				{
					this.Add(key, v);
				}
			}
		}

		public bool TryGetValue(TKey key, out IEnumerable<TValue> values)
		{
			Dictionary<object, TValue> internalValues;

			var result = this.data.TryGetValue(key, out internalValues);
			if (result)
			{
				values = internalValues.Values;
				return result;
			}

			// A missing key gives null here, while the indexer gives an empty sequence.
			values = null;
			return result;
		}

		public void Add(TKey key, TValue value)
		{
			Dictionary<object, TValue> values;

			if (!this.data.TryGetValue(key, out values))
			{
				values = new Dictionary<object, TValue>();
				// A key is created when its first value is added. It stays present even after all
				// of its values are removed.
				this.data[key] = values;
			}

			if (this.ValueUniqueKeyFunction == null)
			{
				// Without a key function the value is its own key, so a null value throws.
				values[value] = value;
			}
			else
			{
				values[this.ValueUniqueKeyFunction(value)] = value;
			}
		}

		public void Add(TKey key, IEnumerable<TValue> values)
		{
			foreach (var val in values)
			{
				this.Add(key, val);
			}
		}

		/// <summary>
		/// Removes a key and all values associated with that key from the dictionary
		/// </summary>
		/// <returns>True if the key existed in the dictionary, false if the key was not found</returns>
		public bool Remove(TKey key)
		{
			return this.data.Remove(key);
		}

		/// <summary>
		/// Remove a single value from a key, leaving other values intact
		/// </summary>
		/// <returns>True if a value was removed</returns>
		public bool Remove(TKey key, TValue value)
		{
			bool removed = false;

			Dictionary<object, TValue> values;
			if (this.data.TryGetValue(key, out values))
			{
				// This reassigns the same instance, so it has no effect.
				this.data[key] = values;

				if (this.ValueUniqueKeyFunction == null)
				{
					removed = values.Remove(value);
				}
				else
				{
					removed = values.Remove(this.ValueUniqueKeyFunction(value));
				}
			}

			return removed;
		}

		/// <summary>
		/// Clears all items from this dictionary
		/// </summary>
		public void Clear()
		{
			this.data.Clear();
		}

		#region ContainsKey

		/// <summary>
		/// Returns true if the given key is contained in this dictionary
		/// </summary>
		public bool ContainsKey(TKey key)
		{
			return this.data.ContainsKey(key);
		}

		#endregion

		public JsonSerializableDictionary<TKey, IEnumerable<TValue>> ToJsonSerializableDictionary()
		{
			var jsonDictionary = new JsonSerializableDictionary<TKey, IEnumerable<TValue>>();

			foreach (var key in this.data.Keys)
			{
				// Each set of values is copied into a List so the JSON result does not share the
				// live inner dictionaries.
				jsonDictionary[key] = new List<TValue>(this.data[key].Values);
			}

			return jsonDictionary;
		}

		/// <summary>
		/// This merges with the existing contents instead of clearing them. The current key
		/// function decides which duplicates collapse.
		/// </summary>
		public void CopyFrom(JsonSerializableDictionary<TKey, IEnumerable<TValue>> jsonDictionary)
		{
			foreach (var pair in jsonDictionary)
			{
				foreach (var val in pair.Value)
				{
					this.Add(pair.Key, val);
				}
			}
		}

		public void CopyFrom(MultiValueDictionary<TKey, TValue> other)
		{
			foreach (var key in other.Keys)
			{
				foreach (var val in other[key])
				{
					this.Add(key, val);
				}
			}
		}
	}
}
