using System;
using System.Collections;
using System.Text;
using System.Runtime.Serialization;

namespace PowerGui.Text
{
	/// <summary>
	/// Read only persistent hashtable
	/// </summary>
	[Serializable]
	public sealed class ReadonlyHashtable : IDictionary, ISerializable, IStyle
	{
		/// <summary>
		/// Only constructors assign this table. Set and Add build a new instance from a clone, so
		/// an existing instance never changes.
		/// </summary>
		private Hashtable data;

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="ReadonlyHashtable"/> class.
		/// </summary>
		public ReadonlyHashtable()
		{
			data = new Hashtable(1);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ReadonlyHashtable"/> class.
		/// </summary>
		/// <param name="dict">The dict.</param>
		public ReadonlyHashtable(IDictionary dict)
		{
			if(dict == null)
			{
				data = new Hashtable(1);
			}
			else
			{
				// This copies every entry, null values included, unlike the private constructor.
				data = new Hashtable(dict);
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ReadonlyHashtable"/> class
		/// with a single key value mapping.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="value">The value.</param>
		public ReadonlyHashtable(object key, object value)
		{
			data = new Hashtable(1);
			
			// A null value leaves the table empty, matching Set, where null means removal.
			if(value != null)
			{
				data[key] = value;
			}
		}

		/// <summary>
		/// private constructor, entries with null values are skipped
		/// </summary>
		/// <param name="table">The table.</param>
		/// <param name="copy">if set to <c>true</c> [copy].</param>
		private ReadonlyHashtable(IDictionary table, bool copy)
		{
			if(table == null)
			{
				data = new Hashtable();
			}
			else
			{
				this.data = new Hashtable();

				// Keys whose value is null are dropped, so a table built here holds no null
				// values.
				foreach(object key in table.Keys)
				{
					if(table[key] != null)
					{
						data[key] = table[key];
					}
				}
			}
		}
		#endregion

		#region Functional Methods
		/// <summary>
		/// add or modify an item in the map, returns original map if value is the same
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="value">The value.</param>
		public ReadonlyHashtable Set(object key, object value)
		{
			// remove is a special case of Set
			if(value == null && !data.Contains(key))
			{
				// opertation not needed
				return this;
			}

			// When nothing would change, the same instance is returned, so a reference comparison
			// with the old table shows whether anything changed. For example, {a=1}.Set("a", 1)
			// returns itself, and {a=1}.Set("a", null) returns {}.
			if(value != null && data.Contains(key) && value.Equals(data[key]))
			{
				// operation not needed
				return this;
			}

			// write the operation - select between removal and change
			Hashtable newHash = this.ToHashtable();

			if(value == null)
			{
				// removal
				newHash.Remove(key);
			}
			else
			{
				// modification
				newHash[key] = value;
			}

			// The clone is copied again here, and null values are dropped.
			return new ReadonlyHashtable(newHash, false);
		}

		/// <summary>
		/// copy items with null values are ignored
		/// </summary>
		/// <param name="values">The values.</param>
		public ReadonlyHashtable Set(IDictionary values)
		{
			if(values == null)
			{
				// Null clears the table. An already empty table is returned as is.
				return data.Count == 0 ? this : new ReadonlyHashtable();
			}

			// Equality is by keys and values. Null-valued entries in values are dropped by the
			// private constructor.
			return Equals(this.data, values) ? this : new ReadonlyHashtable(values, true);
		}

		/// <summary>
		/// add items to existing
		/// </summary>
		/// <param name="values">The values.</param>
		public ReadonlyHashtable Add(IDictionary values)
		{
			if(this.data == null)
			{
				return this;
			}

			// If values has more keys than data, at least one of them is missing from data. The
			// scan is then skipped and a new table is built.
			if(values.Count <= data.Count)
			{
				// try to find reason to change or return this
				bool valid = true;
				
				foreach(object key in values.Keys)
				{
					// One missing key or unequal value is enough to force a copy.
					if(!data.Contains(key) || !object.Equals(data[key], values[key]))
					{
						valid = false;
						break;
					}
				}

				if(valid)
				{
					return this;
				}
			}

            Hashtable newHash = this.ToHashtable();
			
			foreach(object key in values.Keys)
			{
				object value = values[key];
				
				// A null value removes the key. For example, {a=1, b=2}.Add({b=null, c=3}) gives
				// {a=1, c=3}.
				if(value != null)
				{
					newHash[key] = values[key];
				}
				else
				{
					newHash.Remove(key);
				}
			}

			return new ReadonlyHashtable(newHash, false);
		}
		#endregion

		/// <summary>
		/// A table never changes, so it is its own copy.
		/// </summary>
		object ICloneable.Clone()
		{
			return this;
		}

		/// <summary>
		/// Takes from model the values of the keys listed in flag (an ICollection); a key model
		/// lacks is removed.
		/// </summary>
		IStyle IStyle.Apply(IStyle model, object flag)
		{
			ReadonlyHashtable values = (ReadonlyHashtable)model;
			Hashtable taken = new Hashtable();
			foreach(object key in (ICollection)flag)
			{
				taken[key] = values[key];
			}
			return Add(taken);
		}

		#region Accessors
		/// <summary>
		/// Gets or sets the value with the specified key.
		/// </summary>
		public object this[object key]
		{
			get
			{
				// A missing key and a null value both read as null.
				if( this.data.Contains(key) )
				{
					return data[key];
				}
				return null;
			}
			set
			{
				// Writes are refused. Set returns a new table instead.
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Gets an <see cref="T:System.Collections.ICollection"></see> object containing the keys in the <see cref="T:System.Collections.IDictionary"></see> object.
		/// </summary>
		public ICollection Keys
		{
			get
			{
				return this.data.Keys;
			}
		}

		/// <summary>
		/// Gets an <see cref="T:System.Collections.ICollection"></see> object containing the values in the <see cref="T:System.Collections.IDictionary"></see> object.
		/// </summary>
		public ICollection Values
		{
			get
			{
				return data.Values;
			}
		}

		/// <summary>
		/// Gets the number of elements contained in the <see cref="T:System.Collections.ICollection"></see>.
		/// </summary>
		public int Count
		{
			get
			{
				return data.Count;
			}
		}
		#endregion

		#region Object overloads

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String"/> that represents this instance.
		/// </returns>
		public override string ToString()
		{
			StringBuilder result = new StringBuilder();

			result.Append("{");
			bool first = true;
			foreach(object key in data.Keys)
			{
				if(first)
				{
					first = false;
				}
				else
				{
					result.Append(", ");
				}

				// The output looks like {(a = 1), (b = 2)}, with pairs in the table's enumeration
				// order.
				result.AppendFormat("({0} = {1})", key, data[key]);
			}
			result.Append("}");

			return result.ToString();
		}

		/// <summary>
		/// To the hashtable.
		/// </summary>
		public Hashtable ToHashtable()
		{
			// The clone is shallow: the keys and values themselves are shared.
			return (Hashtable)this.data.Clone();
		}

		/// <summary>
		/// Serves as a hash function for a particular type.
		/// </summary>
		/// <returns>
		/// A hash code for the current <see cref="T:System.Object"></see>.
		/// </returns>
		public override int GetHashCode()
		{
			uint result = 0;

			object value;
			// Each pair is hashed on its own: the key's 32-bit hash is rotated left by 4 and the
			// value's hash is XORed in. uint keeps the right shift logical, so 0x80000001 rotates
			// to 0x00000018. A null value adds nothing. The pair hashes are then summed.
			foreach(object key in data.Keys)
			{
				// each pair is combined with a rotating shift and the pairs are summed, so
				// equal combinations of objects produce equal hash codes in any order
				uint pair = (uint)key.GetHashCode();
				pair = pair << 4 | pair >> 28;

				value = data[key];

				if(value != null)
				{
					pair ^= (uint)value.GetHashCode();
				}

				result += pair;
			}

			return (int)result;
		}

		/// <summary>
		/// Determines whether the specified <see cref="T:System.Object"></see> is equal to the current <see cref="T:System.Object"></see>.
		/// </summary>
		/// <param name="obj">The <see cref="T:System.Object"></see> to compare with the current <see cref="T:System.Object"></see>.</param>
		/// <returns>
		/// true if the specified <see cref="T:System.Object"></see> is equal to the current <see cref="T:System.Object"></see>; otherwise, false.
		/// </returns>
		public override bool Equals(object obj)
		{
			if(obj == this)
			{
				return true;
			}

			if(obj == null || !(obj is ReadonlyHashtable))
			{
				return false;
			}

			ReadonlyHashtable right = (ReadonlyHashtable)obj;
			
			// Two instances are equal when they hold the same pairs, whatever the enumeration
			// order.
			return Equals(data, right.data);
		}

		/// <summary>
		/// Compares two object implementing <see cref="IDictionary"/> interface
		/// </summary>
		/// <param name="h1">The h1.</param>
		/// <param name="h2">The h2.</param>
		private static bool Equals(IDictionary h1, IDictionary h2)
		{
			if(h1 == h2)
			{
				return true;
			}

			if(h1 == null)
			{
				// then h2 has to be null also
				// other cases are pres-filtered
				return h2 == null;
			}

			if(h2 == null)
			{
				return false;
			}
			
			// Keys are distinct, so equal counts plus every h1 key found in h2 means the key sets
			// match.
			if(h1.Count != h2.Count)
			{
				return false;
			}
			
			foreach(object key in h1.Keys)
			{
				// object.Equals treats two nulls as equal and a null and a non-null as unequal.
				if(!h2.Contains(key) || !object.Equals(h1[key], h2[key]))
				{
					return false;
				}
			}
			
			return true;
		}
		#endregion

		#region IDictionary context implementation
		#region IEnumerable implementation
		/// <summary>
		/// Returns an enumerator that iterates through a collection.
		/// </summary>
		/// <returns>
		/// An <see cref="T:System.Collections.IEnumerator"></see> object that can be used to iterate through the collection.
		/// </returns>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
		#endregion

		#region IDictionary interface implementation
		/// <summary>
		/// Returns an <see cref="T:System.Collections.IDictionaryEnumerator"></see> object for the <see cref="T:System.Collections.IDictionary"></see> object.
		/// </summary>
		/// <returns>
		/// An <see cref="T:System.Collections.IDictionaryEnumerator"></see> object for the <see cref="T:System.Collections.IDictionary"></see> object.
		/// </returns>
		public IDictionaryEnumerator GetEnumerator()
		{
			return data.GetEnumerator();
		}
		
		/// <summary>
		/// Adds an element with the specified key and value into the <see cref="T:System.Collections.IDictionary"></see> object.
		/// </summary>
		/// <param name="key">The key of the element to add.</param>
		/// <param name="value">The value of the element to add.</param>
		public void Add(object key, object value)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Removes all elements from the <see cref="T:System.Collections.IDictionary"></see> object.
		/// </summary>
		public void Clear()
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Determines whether the <see cref="T:System.Collections.IDictionary"></see> object contains an element with the specified key.
		/// </summary>
		/// <param name="key">The key to locate in the <see cref="T:System.Collections.IDictionary"></see> object.</param>
		/// <returns>
		/// true if the <see cref="T:System.Collections.IDictionary"></see> contains an element with the specified key; otherwise, false.
		/// </returns>
		public bool Contains(object key)
		{
			return data.Contains(key);
		}
		
		/// <summary>
		/// Gets a value indicating whether the <see cref="T:System.Collections.IDictionary"></see> object has a fixed size.
		/// </summary>
		public bool IsFixedSize
		{
			get
			{
				// Fixed size and read-only are reported because every mutator throws
				// NotSupportedException.
				return true;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the <see cref="T:System.Collections.IDictionary"></see> object is read-only.
		/// </summary>
		public bool IsReadOnly
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Removes the element with the specified key from the <see cref="T:System.Collections.IDictionary"></see> object.
		/// </summary>
		/// <param name="key">The key of the element to remove.</param>
		public void Remove(object key)
		{
			throw new NotSupportedException();
		}
		#endregion

		#region ICollection interface implementation
		/// <summary>
		/// Copies the elements of the <see cref="T:System.Collections.ICollection"></see> to an <see cref="T:System.Array"></see>, starting at a particular <see cref="T:System.Array"></see> index.
		/// </summary>
		/// <param name="array">The one-dimensional <see cref="T:System.Array"></see> that is the destination of the elements copied from <see cref="T:System.Collections.ICollection"></see>. The <see cref="T:System.Array"></see> must have zero-based indexing.</param>
		/// <param name="index">The zero-based index in <paramref name="array"></paramref> at which copying begins.</param>
		public void CopyTo(Array array, int index)
		{
			this.data.CopyTo(array, index);
		}

		/// <summary>
		/// Gets a value indicating whether access to the <see cref="T:System.Collections.ICollection"></see> is synchronized (thread safe).
		/// </summary>
		public bool IsSynchronized
		{
			get
			{
				return true;
			}
		}
		
		/// <summary>
		/// Gets an object that can be used to synchronize
		/// </summary>
		public object SyncRoot
		{
			get
			{
				return this;
			}
		}
		#endregion
		#endregion

		#region Persistancy
		/// <summary>
		/// Initializes a new instance of the <see cref="ReadonlyHashtable"/> class.
		/// </summary>
		/// <param name="info">The info.</param>
		/// <param name="context">The context.</param>
		private ReadonlyHashtable(SerializationInfo info, StreamingContext context)
		{
			this.data = new Hashtable();

			// This reads the layout GetObjectData writes: a count, then pairs named "0.k", "0.v",
			// "1.k" and so on. Both methods must keep these names. Null values are restored as
			// stored.
			int count = info.GetInt32("data.Count");
			for(int i = 0; i < count; i++)
			{
				object key = info.GetValue(i + ".k", typeof(object));
				object val = info.GetValue(i + ".v", typeof(object));

				data[key] = val;
			}
		}
		
		/// <summary>
		/// Populates a <see cref="T:System.Runtime.Serialization.SerializationInfo"></see> with the data needed to serialize the target object.
		/// </summary>
		/// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"></see> to populate with data.</param>
		/// <param name="context">The destination (see <see cref="T:System.Runtime.Serialization.StreamingContext"></see>) for this serialization.</param>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("data.Count", this.data.Count);

			// Pairs are numbered from 0 in enumeration order, and the count is written first.
			int i = 0;
			foreach(object key in data.Keys)
			{
				info.AddValue(i + ".k", key);
				info.AddValue(i + ".v", data[key]);
				
				i++;
			}
		}
		#endregion
	}
}
