/*
 * Exercises the running site end to end: xUnit shares one Site fixture across the class, and each
 * test drives its own Browser against it. The tests check the returned HTML, the context XML the
 * browser exposes, response headers, or the effect of a cookie. Multi-step tests keep one Browser
 * so its cookies and last response carry between requests.
 */
using System;
using System.Globalization;
using System.IO;
using Xunit;

// End to end over HTTP against site/, started by start.sh.
public class SiteTests : IClassFixture<Site>
{
	readonly Site site;

	public SiteTests(Site site) { this.site = site; }

	[Fact]
	public void DefaultPageIsBuiltFromPageControls()
	{
		string html = new Browser(site).Get("");
		Assert.Contains("<title>Welcome to FenriTro</title>", html);
		// The _page attribute and the hidden pagename input both carry the current page name,
		// which is firstpage for the default URL.
		Assert.Contains("<table _page=\"firstpage\">", html);
		Assert.Contains("<td align=\"center\" style=\"width:400px;\">", html);
		Assert.Contains("<a href=\"DispatchRequest.aspx?path=default\">", html);
		Assert.Matches("<input type=\"hidden\" name=\"pagename\" id=\"pagename\" value=\"firstpage\" />", html);
		Assert.Contains("paths=\"0\" _page=\"firstpage\"", html);
	}

	[Fact]
	public void ClickMovesAlongThePathAndKeepsTheInputsInTheContext()
	{
		var browser = new Browser(site);
		browser.Register("alice", "alice@example.com");
		Assert.Contains("<title>Registered</title>", browser.Html);
		// The path lists every page visited in order, each preceded by >, and the registration
		// click leaves it on registrationJS.
		Assert.Contains("User path = >firstpage>firstpage>registrationJS", browser.Html);
		Assert.Contains("<page name=\"registrationJS\" version=\"0\">", browser.Context);
		Assert.Contains("<item dbcontrol=\"login\">alice</item><item dbcontrol=\"email\">alice@example.com</item>", browser.Context);
		Assert.Contains("<text>registration inputs saved</text>", browser.Context);
		Assert.Contains("<text>registration page shown</text>", browser.Context);
	}

	[Theory]
	[InlineData("alice", "alice-at-example.com", "Please enter a valid email address\\u002e")]
	[InlineData("", "alice@example.com", "Please enter a login\\u002e")]
	public void RefusedInputsShowTheAlertOnTheSamePage(string login, string email, string message)
	{
		var browser = new Browser(site);
		browser.Register(login, email);
		Assert.Contains("alert('" + message + "');", browser.Html);
		Assert.Contains("<title>Registration</title>", browser.Html);
	}

	[Fact]
	public void DispatchRequestJumpsAtSessionStartAndPrefillShowsSavedInputs()
	{
		Assert.Contains("<title>Welcome to FenriTro</title>", new Browser(site).Get("DispatchRequest.aspx?path=default"));

		var browser = new Browser(site);
		browser.Get("DispatchRequest.aspx?page=registrationJS");
		Assert.Contains("<title>Registration</title>", browser.Html);
		Assert.Contains("name=\"registration$login\" id=\"registration_login\" />", browser.Html);
		browser.Click("registration$register", "registration$login", "bob", "registration$email", "bob@example.com");
		browser.Get("DispatchRequest.aspx?page=registrationJS");
		// The lookahead pins the match to the one input tag whose id is registration_login,
		// whatever order its id and value attributes come in.
		Assert.Matches("<input(?=[^>]*id=\"registration_login\")[^>]*value=\"bob\"", browser.Html);
	}

	[Fact]
	public void PageAttributesShowInTheResponse()
	{
		var browser = new Browser(site);
		Assert.Contains("<script language=\"JavaScript\">window.history.forward(1);</script>", browser.Get(""));
		Assert.Contains("<form method=\"get\"", browser.Get("DispatchRequest.aspx?page=welcomeUser").ToLower());
		browser.Get("DispatchRequest.aspx?page=registrationJS");
		// After registrationJS, displayCentral must omit the history.forward script yet still send
		// Cache-Control no-cache, read from the last response.
		Assert.DoesNotContain("history.forward", browser.Get("displayCentral.aspx"));
		Assert.True(browser.Response.Headers.CacheControl.NoCache);
	}

	[Theory]
	[InlineData("fr", "fr-FR")]
	[InlineData("xx", "en-GB")]
	public void CulturePrefCookieSetsTheContextDateCulture(string cookie, string culture)
	{
		var browser = new Browser(site);
		browser.Cookies.Add(new Uri("http://127.0.0.1:" + site.Port + "/"), new System.Net.Cookie("CulturePref", cookie));
		browser.Get("");
		// The expected date is today in long-date form under the mapped culture, and the unknown
		// code xx must fall back to en-GB.
		Assert.Contains("<contextCreationDate>" + DateTime.Now.ToString("D", new CultureInfo(culture)) + "</contextCreationDate>", browser.Context);
	}
}
