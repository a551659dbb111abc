/*
 * Holds one shared table from SqlDbType to .NET type, built by the static constructor before
 * TypeMapping is first used and exposed through Mapping.
 */
using System;
using System.Data;

namespace fenritro
{
	/// <summary>
	/// Reference: 
	/// http://www.microsoft.com/downloads/details.aspx?FamilyID=B616ACF7-AB60-48BD-8E29-E4250B71C2A8&displaylang=en
	/// </summary>
	public class TypeMapping
	{
		/// <summary>
		/// Every caller gets this same instance, so an Add, Remove or indexer write through Mapping
		/// changes it for the whole application.
		/// </summary>
		private static SqlDbTypeToTypeAssociation map;
	
		static TypeMapping()
		{
			map = new SqlDbTypeToTypeAssociation();

			// Each SqlDbType is added once, since Add throws on duplicates. Several SQL types
			// share a .NET type: Char, NChar, NText, NVarChar, Text and VarChar all map to String,
			// and Variant maps to Object. SqlDbType members not listed have no entry, so looking
			// them up returns null.
			map.Add(SqlDbType.BigInt, typeof(System.Int64));
			map.Add(SqlDbType.Binary, typeof(System.Byte[]));
			map.Add(SqlDbType.Bit , typeof(System.Boolean));
			map.Add(SqlDbType.Char, typeof(System.String));
			map.Add(SqlDbType.DateTime, typeof(System.DateTime));
			map.Add(SqlDbType.Decimal, typeof(System.Decimal));
			map.Add(SqlDbType.Float, typeof(System.Double));
			map.Add(SqlDbType.Image, typeof(System.Byte[]));
			map.Add(SqlDbType.Int, typeof(System.Int32));
			map.Add(SqlDbType.Money, typeof(System.Decimal));
			map.Add(SqlDbType.NChar, typeof(System.String));
			map.Add(SqlDbType.NText, typeof(System.String));
			map.Add(SqlDbType.NVarChar, typeof(System.String));
			map.Add(SqlDbType.Real, typeof(System.Single));
			map.Add(SqlDbType.SmallDateTime, typeof(System.DateTime));
			map.Add(SqlDbType.SmallInt, typeof(System.Int16));
			map.Add(SqlDbType.SmallMoney, typeof(System.Decimal));
			map.Add(SqlDbType.Text, typeof(System.String));
			map.Add(SqlDbType.Timestamp, typeof(System.Byte[]));
			map.Add(SqlDbType.TinyInt, typeof(System.Byte));
			map.Add(SqlDbType.UniqueIdentifier, typeof(System.Guid));
			map.Add(SqlDbType.VarBinary, typeof(System.Byte[]));
			map.Add(SqlDbType.VarChar, typeof(System.String)); 
			map.Add(SqlDbType.Variant, typeof(System.Object)); 
		}
		public static SqlDbTypeToTypeAssociation Mapping
		{
			get { return(map); }
		}
	}
}
