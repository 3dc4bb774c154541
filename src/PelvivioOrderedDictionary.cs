using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Key - value dictionary based on a list, therefore operations on this are slow O(n) rather than fast O(1) for a map
/// Use ONLY when dictionary is guaranteed small and you need the possiblity of modifications inline (the enumeration is not invalid)
/// </summary>

public class PelvivioOrderedDictionary <T_key, T_value> : IEnumerable<KeyValuePair<T_key, T_value>> 
	where T_key : IComparable<T_key>
{
	private List <KeyValuePair <T_key, T_value>> m_List = new List <KeyValuePair <T_key, T_value>> {};
	
	IEnumerator IEnumerable.GetEnumerator() 
	{
		return GetEnumerator();
	}
	
	public void Add(T_key key, T_value value)
	{
		// Add does not check for an existing key, so duplicates are possible; the indexer then
		// only sees the first.
		m_List.Add(new KeyValuePair<T_key, T_value>(key, value));
	}
	
	public void Clear()
	{
		m_List.Clear();
	}
	
	public T_value this[T_key key]
	{
		get
		{
			// Keys match by Equals; the IComparable constraint is not used for lookup.
			int index = m_List.FindIndex(x => { return x.Key.Equals(key); } );
			if(index != -1)
            {
				return m_List[index].Value;
            }
			else
            {
				// A missing key returns default rather than throwing, so it cannot be told apart
				// from a stored default.
				return default(T_value);
            }
		}
		set
		{
			int index = m_List.FindIndex(x => { return x.Key.Equals(key); } );
			if(index != -1)
            {
				// Overwriting in place keeps the entry's position, so insertion order is
				// preserved.
				m_List[index] = new KeyValuePair<T_key, T_value>(key, value);
            }
			else
            {
				Add(key, value);
            }
		}
	}
	
	public IEnumerator<KeyValuePair<T_key, T_value>> GetEnumerator ()
	{
		// Walks a copy, so entries may be set or added while enumerating.
		return new List <KeyValuePair <T_key, T_value>> (m_List).GetEnumerator();
	}
}
