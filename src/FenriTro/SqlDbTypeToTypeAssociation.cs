/*
 * Typed dictionary from SqlDbType values to .NET types, with DictionaryBase doing the storage. Add
 * throws on a duplicate key while the indexer setter overwrites. ContainsKey performs the same
 * check as Contains, and ContainsValue scans every stored value for the same Type.
 */
using System;
using System.Collections;
using System.Data; 


namespace fenritro
{
	public class SqlDbTypeToTypeAssociation: DictionaryBase 
	{
		public SqlDbTypeToTypeAssociation() 
		{
		}
		
		public virtual System.Type this[SqlDbType key]
		{
			get
			{
				// A key with no entry yields null rather than an exception.
				return((System.Type) Dictionary[key]);
			}
			set
			{
				Dictionary[key] = value;
			}
		}
		
		public virtual void Add(SqlDbType key, System.Type value)
		{
			Dictionary.Add(key, value);
		}
		
		public virtual bool Contains(SqlDbType key)
		{
			return Dictionary.Contains(key);
		}

		public virtual bool ContainsKey(SqlDbType key)
		{
			return Dictionary.Contains(key);
		}

		public virtual bool ContainsValue(System.Type value)
		{
			foreach (System.Type sqlType in Dictionary.Values) 
			{
				if (sqlType == value) return true;
			}
			return false;
		}
		
		public virtual void Remove(SqlDbType key)
		{
			Dictionary.Remove(key);
		}
		
		public virtual ICollection Keys
		{
			get { return(Dictionary.Keys); }
		}
		
		public virtual ICollection Values
		{
			get { return(Dictionary.Values); }
		}
	}
}
