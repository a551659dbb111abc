/*
 * Runs registrations through a live site. Checks in the HTML, in the debug footer's XML context
 * and in the database rows that both save points run, that a taken login is refused, and that a
 * parameter derived from the server gets the posted text in its own type. SavePointErrorTests
 * starts each case on its own edited copy of the site to reach the error paths of the save-point
 * files.
 */
using System;
using System.Collections.Specialized;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

// The save points end to end: the site, the SQL Server stand-in and MariaDB, all started by start.sh.
public class SavePointTests : IClassFixture<Site>
{
	readonly Site site;

	public SavePointTests(Site site) { this.site = site; }

	/// <summary>
	/// Logins are random because one Site, with its database, is shared by all tests of the class.
	/// </summary>
	static string NewLogin() { return "u" + Guid.NewGuid().ToString("N").Substring(0, 12); }

	// The rows of a query whose first column is the login, without that column.
	string[] RowsOf(string login, string sql)
	{
		// For example, with login u1 a row made of u1, a tab and 7 becomes just 7; rows of other
		// logins are dropped.
		return Array.ConvertAll(Array.FindAll(site.Query(sql).Split('\n'), row => row.StartsWith(login + "\t")), row => row.Substring(login.Length + 1));
	}

	[Fact]
	public void NewUserRunsBothSavePointsAndReachesTheLastPage()
	{
		string login = NewLogin();
		var browser = new Browser(site);
		browser.Register(login, login + "@example.com");
		Assert.Contains("<title>Registered</title>", browser.Html);
		string id = Regex.Match(browser.Context, "<savepoint name=\"signup\" version=\"0\"><insertDate>[^<]*</insertDate><Output><Name>@id</Name><Value>(\\d+)</Value></Output></savepoint>").Groups[1].Value;
		Assert.NotEqual("", id);
		Assert.Matches("<savepoint name=\"logRegistration\" version=\"0\"><insertDate>[^<]*</insertDate><ReturnValue><Name>@RETURN_VALUE</Name><Value>0</Value></ReturnValue></savepoint>", browser.Context);
		// The id stored in Users must equal the output of the signup save point, and userTrack
		// holds the trail of pages, each after a >, ending at registrationJS.
		Assert.Equal(new[] { id + "\t" + login + "@example.com\t>firstpage>firstpage>registrationJS" }, RowsOf(login, "SELECT login, id, email, userTrack FROM Users"));
		Assert.Equal(new[] { login + "@example.com" }, RowsOf(login, "SELECT login, email FROM RegistrationLog"));
	}

	[Fact]
	public void TakenLoginIsRefusedAndThePageStays()
	{
		string login = NewLogin();
		new Browser(site).Register(login, login + "@example.com");
		var browser = new Browser(site);
		browser.Register(login, "other@example.com");
		Assert.Contains("alert('The registration failed\\u003a This login is already taken\\u002e", browser.Html);
		Assert.Contains("<title>Registration</title>", browser.Html);
		browser.Get("displayCentral.aspx");
		Assert.Contains("<exceptionMessage>This login is already taken.", browser.Context);
		Assert.Single(RowsOf(login, "SELECT login, id FROM Users"));
	}

	[Fact]
	public void ParameterAskedOfTheServerTakesThePostedValueInItsOwnType()
	{
		site.Query("CREATE OR REPLACE PROCEDURE Weigh(IN weight DECIMAL(5,2)) BEGIN END");
		var posted = new NameValueCollection { { "@weight", "72.5" } };
		string db = "Data Source=127.0.0.1,14330;Initial Catalog=FenriTro;User ID=fenritro;Password=fenritro;Encrypt=false";
		Assert.Equal(72.5m, FenriTro.SPGenerator.GenerateSqlAutomatic(new SqlConnection(db), "Weigh", posted).Parameters["@weight"].Value);
		Assert.Equal(72.5m, fenritro.SPGenerator.GenerateSQLAutomatic(new SqlConnection(db), "Weigh", posted).Parameters["@weight"].Value);
	}
}

public class SavePointErrorTests
{
	// Runs test on a copy of site/ whose file name has oldText replaced by newText.
	static void WithSite(string name, string oldText, string newText, Action<Site> test)
	{
		// The copy is deleted only after the Site started on it has been disposed.
		string dir = Site.CopyOfSite(d => File.WriteAllText(Path.Combine(d, name), File.ReadAllText(Path.Combine(d, name)).Replace(oldText, newText)));
		try
		{
			using (var site = new Site(dir))
				test(site);
		}
		finally { Directory.Delete(dir, true); }
	}

	[Theory]
	[InlineData("nopage.login", "<error> In nopage.login the first parameter should be a page name</error>")]
	[InlineData("registrationJS.nosuchcontrol", "<error>No dbcontrol nosuchcontrol has been defined</error>")]
	public void DBControlThatDoesNotExistGivesTheErrorInTheContext(string dbControl, string error)
	{
		// Each case points the save point's control reference, registrationJS.login, at a page or
		// control that does not exist; registration then stays on its page, and the error goes
		// into the context.
		WithSite("DBSavePoints.xml", "registrationJS.login", dbControl, site =>
		{
			var browser = new Browser(site);
			browser.Register("carol", "carol@example.com");
			Assert.Contains("<title>Registration</title>", browser.Html);
			browser.Get("displayCentral.aspx");
			Assert.Contains(error, browser.Context);
		});
	}

	[Fact]
	public void TextOutputWithAnAmpersandGoesIntoTheContext()
	{
		WithSite("StoredProceduresData.xml", "SqlDbType=\"Int\" direction=\"Output\"", "SqlDbType=\"NVarChar\" direction=\"Output\" size=\"50\"", site =>
		{
			// The procedure returns the login as text output, so Tom & Jerry must come back with
			// its ampersand escaped as XML inside the context, which Browser.Context decodes from
			// HTML only once.
			site.Query("CREATE OR REPLACE PROCEDURE CreateUserOnline(IN login VARCHAR(50), IN email VARCHAR(100), IN userTrack VARCHAR(400), OUT id VARCHAR(50)) SET id = login");
			var browser = new Browser(site);
			browser.Register("Tom & Jerry", "tom@example.com");
			Assert.Contains("<Output><Name>@id</Name><Value>Tom &amp; Jerry</Value></Output>", browser.Context);
		});
	}
}
