/*
 * Checks that both SPGenerator classes, FenriTro's and the lowercase fenritro one, build a
 * stored-procedure SqlCommand from an XML file of procedures grouped by database. Each must pick
 * the procedure by database and procedure name regardless of case and fill its parameters from the
 * posted values.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using Xunit;

public class SPGeneratorTests
{
	/// <summary>
	/// OtherDb holds a CreateUserOnline of its own and FenriTro lists other procedures around it,
	/// so a generator that took the wrong database or procedure would give another parameter list.
	/// </summary>
	const string Procedures = @"<sprocs>
  <database name='OtherDb'>
    <sproc name='CreateUserOnline'><param name='@wrong' SqlDbType='Int' direction='Input'/></sproc>
  </database>
  <database name='FenriTro'>
    <sproc name='Other'><param name='@other' SqlDbType='Int' direction='Input'/></sproc>
    <sproc name='CreateUserOnline'>
      <param name='@login' SqlDbType='NVarChar' direction='Input' size='5'/>
      <param name='@age' SqlDbType='Float' direction='Input'/>
      <param name='@photo' SqlDbType='VarBinary' direction='Input' size='16'/>
      <param name='@id' SqlDbType='Int' direction='Output'/>
    </sproc>
    <sproc name='Later'><param name='@later' SqlDbType='Int' direction='Input'/></sproc>
  </database>
</sprocs>";

	static string Write()
	{
		string file = Path.GetTempFileName();
		File.WriteAllText(file, Procedures);
		return file;
	}

	static NameValueCollection Posted()
	{
		return new NameValueCollection { { "@login", "johnathan" } };
	}

	public static IEnumerable<object[]> SqlGenerators()
	{
		yield return new object[] { (Func<string, string, SqlCommand>)((file, db) => new FenriTro.SPGenerator(file).GenerateSqlCommandandParams(db, "createuseronline", Posted())) };
		yield return new object[] { (Func<string, string, SqlCommand>)((file, db) => new fenritro.SPGenerator(file).GenerateSQLCommandandParams(db, "createuseronline", Posted())) };
	}

	[Theory]
	[MemberData(nameof(SqlGenerators))]
	public void SqlCommandTakesTheParametersOfTheNamedProcedureOfTheDatabase(Func<string, string, SqlCommand> generate)
	{
		string file = Write();
		SqlCommand cmd = generate(file, "FENRITRO");
		Assert.Equal(CommandType.StoredProcedure, cmd.CommandType);
		Assert.Equal(4, cmd.Parameters.Count);
		SqlParameter login = cmd.Parameters[0], age = cmd.Parameters[1], photo = cmd.Parameters[2], id = cmd.Parameters[3];
		Assert.Equal("@login", login.ParameterName);
		Assert.Equal(ParameterDirection.Input, login.Direction);
		Assert.Equal(SqlDbType.NVarChar, login.SqlDbType);
		// size='5' cuts the posted johnathan to its first five characters, johna.
		Assert.Equal(5, login.Size);
		Assert.Equal("johna", login.Value);
		Assert.Equal(SqlDbType.Float, age.SqlDbType);
		// @age was not posted, so the Float parameter gets the string 0; the unposted VarBinary
		// and the Output parameter stay null.
		Assert.Equal("0", age.Value);
		Assert.Null(photo.Value);
		Assert.Equal(ParameterDirection.Output, id.Direction);
		Assert.Null(id.Value);
	}
}
