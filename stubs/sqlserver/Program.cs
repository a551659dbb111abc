// Stand-in for SQL Server, for the site's save points: a small TDS 7.4 server on 127.0.0.1 that
// answers what System.Data.SqlClient sends (PRELOGIN, LOGIN7, RPC calls of stored procedures and
// the RPC of SqlCommandBuilder.DeriveParameters) and hands the real work on to MariaDB through
// MySqlConnector: a called procedure runs as a MariaDB stored procedure of the login's database.
// Usage: SqlServerStandIn PORT MARIADB_CONNECTION_STRING
using System.Data;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using MySqlConnector;

var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
listener.Start();
Console.WriteLine("SQL Server stand-in on 127.0.0.1:" + args[0]);
while (true)
{
	var client = await listener.AcceptTcpClientAsync();
	_ = Task.Run(() => new TdsSession(client, args[1]).Run());
}

// A TDS type: the token, the length byte or the maximum length, and the decimal precision and scale.
record TdsType(byte Token, int Length, byte Precision = 0, byte Scale = 0)
{
	public const byte IntN = 0x26, FltN = 0x6D, DecimalN = 0x6A, NVarChar = 0xE7, NChar = 0xEF, VarChar = 0xA7, Char = 0xAF;
	public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
	public bool IsText => Token is NVarChar or NChar or VarChar or Char;
	public Encoding Encoding => Token is NVarChar or NChar ? Encoding.Unicode : Encoding.Latin1;

	public static TdsType Read(BinaryReader r)
	{
		byte token = r.ReadByte();
		switch (token)
		{
			case IntN: case FltN: return new TdsType(token, r.ReadByte());
			case DecimalN: return new TdsType(token, r.ReadByte(), r.ReadByte(), r.ReadByte());
			case NVarChar: case NChar: case VarChar: case Char:
				var type = new TdsType(token, r.ReadUInt16());
				r.ReadBytes(5);
				if (type.Length == 0xFFFF) throw new NotSupportedException("(max) parameters are not handled");
				return type;
			// Only these types are taken from RPC parameters, whereas SQL Server also accepts
			// types such as bit, date and time, and binary.
			default: throw new NotSupportedException($"TDS type 0x{token:X2} is not handled");
		}
	}

	public object? ReadValue(BinaryReader r)
	{
		if (IsText)
		{
			int size = r.ReadUInt16();
			return size == 0xFFFF ? null : Encoding.GetString(r.ReadBytes(size));
		}
		int n = r.ReadByte();
		if (n == 0) return null;
		if (Token == IntN)
			return n switch { 1 => r.ReadByte(), 2 => r.ReadInt16(), 4 => r.ReadInt32(), _ => r.ReadInt64() };
		if (Token == FltN)
			return n == 4 ? r.ReadSingle() : r.ReadDouble();
		bool positive = r.ReadByte() == 1;
		var magnitude = new BigInteger(r.ReadBytes(n - 1), isUnsigned: true);
		decimal value = (decimal)magnitude / (decimal)BigInteger.Pow(10, Scale);
		return positive ? value : -value;
	}

	public void Write(BinaryWriter w)
	{
		w.Write(Token);
		if (IsText)
		{
			w.Write((ushort)Length);
			w.Write(Collation);
		}
		else
		{
			w.Write((byte)Length);
			if (Token == DecimalN) { w.Write(Precision); w.Write(Scale); }
		}
	}

	public void WriteValue(BinaryWriter w, object? value)
	{
		if (value == null || value is DBNull)
		{
			if (IsText) w.Write((ushort)0xFFFF); else w.Write((byte)0);
		}
		else if (IsText)
		{
			byte[] bytes = Encoding.GetBytes(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)!);
			w.Write((ushort)bytes.Length);
			w.Write(bytes);
		}
		else if (Token == IntN)
		{
			w.Write((byte)Length);
			w.Write(BitConverter.GetBytes(Convert.ToInt64(value)), 0, Length);
		}
		else if (Token == FltN)
		{
			w.Write((byte)Length);
			if (Length == 4) w.Write(Convert.ToSingle(value)); else w.Write(Convert.ToDouble(value));
		}
		else
		{
			decimal d = Convert.ToDecimal(value);
			var magnitude = new BigInteger(Math.Round(Math.Abs(d) * (decimal)BigInteger.Pow(10, Scale)));
			byte[] bytes = new byte[16];
			magnitude.TryWriteBytes(bytes, out _, isUnsigned: true);
			w.Write((byte)17);
			w.Write((byte)(d >= 0 ? 1 : 0));
			w.Write(bytes);
		}
	}

	// The TDS type for a column of MariaDB's result.
	public static TdsType For(Type type, int? scale) => Type.GetTypeCode(type) switch
	{
		TypeCode.Byte or TypeCode.SByte or TypeCode.Int16 or TypeCode.UInt16 or TypeCode.Int32 => new TdsType(IntN, 4),
		TypeCode.UInt32 or TypeCode.Int64 or TypeCode.UInt64 => new TdsType(IntN, 8),
		TypeCode.Single => new TdsType(FltN, 4),
		TypeCode.Double => new TdsType(FltN, 8),
		TypeCode.Decimal => new TdsType(DecimalN, 17, 38, (byte)(scale ?? 0)),
		_ => new TdsType(NVarChar, 8000),
	};
}

record RpcParameter(string Name, bool Output, TdsType Type, object? Value);

class TdsSession(TcpClient client, string mariaDbConnection)
{
	const byte Reply = 0x04;
	const int PacketSize = 4096;
	readonly NetworkStream stream = client.GetStream();
	MySqlConnection? db;

	public void Run()
	{
		using (client)
		{
			try
			{
				while (ReadMessage(out byte type, out byte[] message))
				{
					// Only PRELOGIN, LOGIN7 and RPC are answered here. A SQL batch or any other
					// message is logged and ends the session, where SQL Server would run the
					// batch.
					if (type == 0x12) Send(PreLoginAnswer());
					else if (type == 0x10) Send(Login(message));
					else if (type == 0x03) Send(Rpc(message));
					else throw new InvalidDataException($"TDS message type 0x{type:X2} is not handled");
				}
			}
			catch (Exception e) when (e is IOException or EndOfStreamException) { }
			catch (Exception e) { Console.Error.WriteLine(e); }
			finally { db?.Dispose(); }
		}
	}

	bool ReadMessage(out byte type, out byte[] message)
	{
		var body = new MemoryStream();
		byte[] header = new byte[8];
		type = 0;
		while (true)
		{
			if (stream.ReadAtLeast(header, 8, throwOnEndOfStream: false) < 8) { message = Array.Empty<byte>(); return false; }
			type = header[0];
			byte[] payload = new byte[(header[2] << 8 | header[3]) - 8];
			stream.ReadExactly(payload);
			body.Write(payload);
			if ((header[1] & 0x01) != 0) { message = body.ToArray(); return true; }
		}
	}

	void Send(byte[] message)
	{
		int offset = 0;
		byte packetId = 1;
		do
		{
			int size = Math.Min(PacketSize - 8, message.Length - offset);
			bool last = offset + size == message.Length;
			int length = size + 8;
			stream.Write(new byte[] { Reply, (byte)(last ? 1 : 0), (byte)(length >> 8), (byte)length, 0, 0, packetId++, 0 });
			stream.Write(message, offset, size);
			offset += size;
		} while (offset < message.Length);
	}

	static byte[] PreLoginAnswer()
	{
		// VERSION (6 bytes at 11), ENCRYPTION (1 byte at 17: not supported), terminator.
		return new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 15, 0, 0, 0, 0, 0, 0x02 };
	}

	byte[] Login(byte[] message)
	{
		// Only the database name is read from LOGIN7: user name and password are ignored, and any
		// login is accepted once the MariaDB connection opens, whereas SQL Server checks them.
		string database = Encoding.Unicode.GetString(message, BitConverter.ToUInt16(message, 68), BitConverter.ToUInt16(message, 70) * 2);
		var tokens = new Tokens();
		try
		{
			db = new MySqlConnection(new MySqlConnectionStringBuilder(mariaDbConnection) { Database = database }.ConnectionString);
			db.Open();
		}
		catch (MySqlException e)
		{
			tokens.Error(4060, e.Message, "");
			tokens.Done(0xFD, 0x02, 0);
			return tokens.ToArray();
		}
		tokens.EnvChange(1, w => { Tokens.BVarChar(w, database); Tokens.BVarChar(w, "master"); });
		tokens.EnvChange(7, w => { w.Write((byte)5); w.Write(TdsType.Collation); w.Write((byte)0); });
		tokens.EnvChange(4, w => { Tokens.BVarChar(w, PacketSize.ToString()); Tokens.BVarChar(w, PacketSize.ToString()); });
		tokens.Token(0xAD, w =>
		{
			w.Write((byte)1);
			w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
			Tokens.BVarChar(w, "SQL Server stand-in");
			w.Write(new byte[] { 15, 0, 0, 0 });
		});
		tokens.Done(0xFD, 0, 0);
		return tokens.ToArray();
	}

	byte[] Rpc(byte[] message)
	{
		var r = new BinaryReader(new MemoryStream(message));
		r.BaseStream.Position = r.ReadUInt32();
		int nameLength = r.ReadUInt16();
		// A procedure sent by its number, as sp_executesql is, is not run as that system procedure
		// here but called on MariaDB under the name # plus the number.
		string procedure = nameLength == 0xFFFF ? "#" + r.ReadUInt16() : Encoding.Unicode.GetString(r.ReadBytes(nameLength * 2));
		r.ReadUInt16();
		var parameters = new List<RpcParameter>();
		while (r.BaseStream.Position < r.BaseStream.Length)
		{
			string name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
			bool output = (r.ReadByte() & 0x01) != 0;
			var type = TdsType.Read(r);
			parameters.Add(new RpcParameter(name, output, type, type.ReadValue(r)));
		}

		procedure = procedure.Split('.').Last().Trim('[', ']');
		var tokens = new Tokens();
		try
		{
			if (procedure.Equals("sp_procedure_params_100_managed", StringComparison.OrdinalIgnoreCase))
				ProcedureParameters(tokens, (string)parameters.First(p => p.Name == "@procedure_name").Value!);
			else
				Call(tokens, procedure, parameters);
			// The return status is always 0 here, whereas SQL Server sends the integer the
			// procedure returned.
			tokens.Token(0x79, w => w.Write(0), withLength: false);
			tokens.Done(0xFE, 0, 0);
		}
		catch (MySqlException e)
		{
			tokens = new Tokens();
			// Every MariaDB error is reported as error 50000 of severity 16 under the procedure's
			// name, whereas SQL Server gives each error its own number and severity.
			tokens.Error(50000, e.Message, procedure);
			tokens.Done(0xFE, 0x02, 0);
		}
		return tokens.ToArray();
	}

	void Call(Tokens tokens, string procedure, List<RpcParameter> parameters)
	{
		using var cmd = new MySqlCommand(procedure, db) { CommandType = CommandType.StoredProcedure };
		foreach (var p in parameters)
			cmd.Parameters.Add(new MySqlParameter(p.Name.TrimStart('@'), p.Value ?? DBNull.Value)
			{
				Direction = !p.Output ? ParameterDirection.Input : p.Value == null ? ParameterDirection.Output : ParameterDirection.InputOutput,
			});
		using (var reader = cmd.ExecuteReader())
		{
			do
			{
				if (reader.FieldCount == 0) continue;
				var schema = reader.GetColumnSchema();
				var columns = schema.Select(c => (c.ColumnName, TdsType.For(c.DataType!, c.NumericScale))).ToList();
				var rows = new List<object?[]>();
				while (reader.Read())
				{
					var row = new object?[reader.FieldCount];
					reader.GetValues(row!);
					rows.Add(row);
				}
				tokens.Rowset(columns, rows);
			} while (reader.NextResult());
		}
		for (int i = 0; i < parameters.Count; i++)
		{
			if (!parameters[i].Output) continue;
			var p = parameters[i];
			object? value = cmd.Parameters[i].Value;
			tokens.Token(0xAC, w =>
			{
				w.Write((ushort)i);
				Tokens.BVarChar(w, p.Name);
				w.Write((byte)0x01);
				w.Write(0u);
				w.Write((ushort)0);
				p.Type.Write(w);
				p.Type.WriteValue(w, value);
			}, withLength: false);
		}
	}

	// The rowset that SqlCommandBuilder.DeriveParameters reads, from MariaDB's information_schema.
	void ProcedureParameters(Tokens tokens, string procedure)
	{
		var rows = new List<object?[]>();
		using (var exists = new MySqlCommand("SELECT COUNT(*) FROM information_schema.ROUTINES WHERE ROUTINE_SCHEMA = DATABASE() AND ROUTINE_TYPE = 'PROCEDURE' AND ROUTINE_NAME = @name", db))
		{
			exists.Parameters.AddWithValue("@name", procedure);
			if (Convert.ToInt64(exists.ExecuteScalar()) > 0)
				rows.Add(new object?[] { "@RETURN_VALUE", 4, (int)SqlDbTypeNumber.Int, null, 10, 0 });
		}
		using var cmd = new MySqlCommand("SELECT PARAMETER_NAME, PARAMETER_MODE, DATA_TYPE, CHARACTER_MAXIMUM_LENGTH, NUMERIC_PRECISION, NUMERIC_SCALE FROM information_schema.PARAMETERS WHERE SPECIFIC_SCHEMA = DATABASE() AND ROUTINE_TYPE = 'PROCEDURE' AND SPECIFIC_NAME = @name AND PARAMETER_MODE IS NOT NULL ORDER BY ORDINAL_POSITION", db);
		cmd.Parameters.AddWithValue("@name", procedure);
		using var reader = cmd.ExecuteReader();
		while (reader.Read())
		{
			int mode = reader.GetString(1) switch { "IN" => 1, "INOUT" => 2, _ => 3 };
			// Only these six MariaDB types are described; any other parameter type throws an
			// exception that Rpc does not catch, so the session ends, where SQL Server would
			// describe the parameter.
			var type = reader.GetString(2) switch
			{
				"int" => SqlDbTypeNumber.Int,
				"decimal" => SqlDbTypeNumber.Decimal,
				"double" => SqlDbTypeNumber.Float,
				"float" => SqlDbTypeNumber.Real,
				"char" => SqlDbTypeNumber.NChar,
				"varchar" => SqlDbTypeNumber.NVarChar,
				string other => throw new NotSupportedException("MariaDB type " + other + " is not handled"),
			};
			rows.Add(new object?[] { "@" + reader.GetString(0), mode, (int)type, reader.IsDBNull(3) ? null : reader.GetInt64(3), reader.IsDBNull(4) ? null : reader.GetInt64(4), reader.IsDBNull(5) ? null : reader.GetInt64(5) });
		}
		var smallInt = new TdsType(TdsType.IntN, 2);
		var integer = new TdsType(TdsType.IntN, 4);
		tokens.Rowset(new List<(string, TdsType)>
		{
			("PARAMETER_NAME", new TdsType(TdsType.NVarChar, 256)),
			("PARAMETER_TYPE", smallInt),
			("MANAGED_DATA_TYPE", smallInt),
			("CHARACTER_MAXIMUM_LENGTH", integer),
			("NUMERIC_PRECISION", smallInt),
			("NUMERIC_SCALE", smallInt),
		}, rows);
	}
}

// The numbers of System.Data.SqlDbType that the procedures' types map to.
enum SqlDbTypeNumber { Decimal = 5, Float = 6, Int = 8, NChar = 10, NVarChar = 12, Real = 13 }

// Writes the tokens of one reply.
class Tokens
{
	readonly MemoryStream body = new();
	readonly BinaryWriter w;

	public Tokens() { w = new BinaryWriter(body); }

	public byte[] ToArray() => body.ToArray();

	public static void BVarChar(BinaryWriter w, string s)
	{
		w.Write((byte)s.Length);
		w.Write(Encoding.Unicode.GetBytes(s));
	}

	static void UsVarChar(BinaryWriter w, string s)
	{
		w.Write((ushort)s.Length);
		w.Write(Encoding.Unicode.GetBytes(s));
	}

	// A token, with its u16 length before the data unless withLength is false.
	public void Token(byte token, Action<BinaryWriter> data, bool withLength = true)
	{
		var part = new MemoryStream();
		data(new BinaryWriter(part));
		w.Write(token);
		if (withLength) w.Write((ushort)part.Length);
		w.Write(part.ToArray());
	}

	public void EnvChange(byte type, Action<BinaryWriter> values) => Token(0xE3, d => { d.Write(type); values(d); });

	public void Done(byte token, ushort status, long rows)
	{
		w.Write(token);
		w.Write(status);
		w.Write((ushort)0);
		w.Write(rows);
	}

	public void Error(int number, string message, string procedure) => Token(0xAA, d =>
	{
		d.Write(number);
		d.Write((byte)1);
		d.Write((byte)16);
		UsVarChar(d, message);
		BVarChar(d, "");
		BVarChar(d, procedure);
		d.Write(1);
	});

	public void Rowset(List<(string Name, TdsType Type)> columns, List<object?[]> rows)
	{
		w.Write((byte)0x81);
		w.Write((ushort)columns.Count);
		foreach (var column in columns)
		{
			w.Write(0u);
			w.Write((ushort)0x0001);
			column.Type.Write(w);
			BVarChar(w, column.Name);
		}
		foreach (var row in rows)
		{
			w.Write((byte)0xD1);
			for (int i = 0; i < columns.Count; i++)
				columns[i].Type.WriteValue(w, row[i]);
		}
		Done(0xFF, 0x0011, rows.Count);
	}
}
