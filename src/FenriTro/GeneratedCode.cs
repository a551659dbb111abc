/*
 * Maps SQL Server parameter types to .NET runtime types through a typed wrapper over
 * DictionaryBase. The static constructor fills one shared map the first time TypeMapping is used,
 * and callers read it through Mapping. Any SqlDbType not added there has no entry.
 */
using System;
using System.Collections;
using System.Data; // this is for the type definitions;
using System.Data.SqlClient;


namespace FenriTro
{
	/// <summary>
	/// The purpose of this class is to map a SqlDbType parameter from SqlServer
	/// to .Net data type.
	/// </summary>
	public class SqlDBTypeTOTypeAssociation : DictionaryBase
	{
		public SqlDBTypeTOTypeAssociation()
		{
		}

		public virtual Type this[SqlDbType key]
		{
			// Reads go through the underlying Hashtable, so a key with no entry yields null
			// instead of throwing. The setter adds a new entry or replaces an existing one.
			get { return (Type)Dictionary[key]; }
			set { Dictionary[key] = value; }
		}

		public virtual void Add(SqlDbType key, Type value)
		{
			// Unlike the indexer setter, this throws ArgumentException when the key is already
			// present.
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

		public virtual bool ContainsValue(Type value)
		{
			// Scans every entry, comparing Type references, and returns true as soon as any key
			// maps to the given type.
			foreach(Type t in Dictionary.Values) 
			{
				if (t == value)
					return true;
			}
			return false;
		}

		public virtual void Remove(SqlDbType key)
		{
			Dictionary.Remove(key);
		}

		public virtual ICollection Keys { get { return Dictionary.Keys; } }

		public virtual ICollection Values { get { return Dictionary.Values; } }
	}

	public class TypeMapping
	{
		private static SqlDBTypeTOTypeAssociation map;
		public static SqlDBTypeTOTypeAssociation Mapping
		{
			get
			{
				return map;
			}
		}

		static TypeMapping()
		{
			map = new SqlDBTypeTOTypeAssociation();

			// mapping sqldb types to system types
			map.Add(SqlDbType.BigInt, typeof(Int64));
			// Several keys share one type (Binary, Image, Timestamp and VarBinary all give
			// Byte[]), so a Type cannot be mapped back to a single SqlDbType.
			map.Add(SqlDbType.Binary, typeof(Byte[]));
			map.Add(SqlDbType.Bit, typeof(bool));
			map.Add(SqlDbType.Char, typeof(String));
			map.Add(SqlDbType.DateTime, typeof(DateTime));
			map.Add(SqlDbType.Decimal, typeof(decimal));
			map.Add(SqlDbType.Float, typeof(double));
			map.Add(SqlDbType.Image, typeof(Byte[]));
			map.Add(SqlDbType.Int, typeof(int));
			map.Add(SqlDbType.Money, typeof(Decimal));
			map.Add(SqlDbType.NChar, typeof(String));
			map.Add(SqlDbType.NText, typeof(String));
			map.Add(SqlDbType.NVarChar, typeof(String));
			map.Add(SqlDbType.Real, typeof(Single));
			map.Add(SqlDbType.SmallDateTime, typeof(DateTime));
			map.Add(SqlDbType.SmallInt, typeof(Int16));
			map.Add(SqlDbType.SmallMoney, typeof(Decimal));
			map.Add(SqlDbType.Text, typeof(String));
			map.Add(SqlDbType.Timestamp, typeof(Byte[]));
			map.Add(SqlDbType.TinyInt, typeof(Byte));
			map.Add(SqlDbType.UniqueIdentifier, typeof(Guid));
			map.Add(SqlDbType.VarBinary, typeof(Byte[]));
			map.Add(SqlDbType.VarChar, typeof(String));
			map.Add(SqlDbType.Variant, typeof(Object));
		}
	}
}
