/*
 * Starts a copied site with one or two files edited for each case and checks that the page shows
 * the expected configuration error instead of a form. Start fetches each path in a fresh session
 * and joins the pages, so one run can check errors that appear on different pages.
 */
using System;
using System.IO;
using Xunit;

// Each error path in a copy of site/ with one or two files changed.
public class SiteErrorTests
{
	// The pages at paths ("" when none), each in a new session.
	static string Start(Action<string> edit, params string[] paths)
	{
		string dir = Site.CopyOfSite(edit);
		try
		{
			using (var site = new Site(dir))
				return string.Concat(Array.ConvertAll(paths.Length == 0 ? new[] { "" } : paths, path => new Browser(site).Get(path)));
		}
		finally { Directory.Delete(dir, true); }
	}

	[Fact]
	public void MissingAllPathsKeyIsNamed()
	{
		// Renaming the key leaves Web.config without APP_ALLPATHS.
		string html = Start(dir => File.WriteAllText(Path.Combine(dir, "Web.config"), File.ReadAllText(Path.Combine(dir, "Web.config")).Replace("APP_ALLPATHS", "NOT_ALLPATHS")));
		Assert.Contains("Please add a key APP_ALLPATHS with value set to your XML document path in Web.Config", html);
		Assert.DoesNotContain("<form", html);
	}

	[Fact]
	public void MalformedAllPathsAndMissingMenuControlAreShown()
	{
		string html = Start(dir =>
		{
			// An unclosed element makes AllPaths.xml malformed, and removing menuControl trips a
			// second check that shows on the same page.
			File.WriteAllText(Path.Combine(dir, "AllPaths.xml"), "<AllPaths><Path>");
			File.WriteAllText(Path.Combine(dir, "PageControls.xml"), File.ReadAllText(Path.Combine(dir, "PageControls.xml")).Replace("<menuControl>myMenu</menuControl>", ""));
		});
		Assert.Contains("Error while loading the XML file defined in APP_ALLPATHS.", html);
		// The angle brackets come HTML-encoded as numeric character references.
		Assert.Contains("Define a node &#0060;menuControl&#0062; in the XML APP_PAGECONTROLS.", html);
		Assert.DoesNotContain("<form", html);
	}

	[Fact]
	public void MissingPageControlsFileIsShown()
	{
		string html = Start(dir => File.Delete(Path.Combine(dir, "PageControls.xml")));
		Assert.Contains("The file defined in APP_PAGECONTROLS was not found.", html);
		Assert.DoesNotContain("<form", html);
	}

	[Fact]
	public void ActionClassWhoseConstructorThrowsOrThatDoesNotExistIsNamed()
	{
		string html = Start(dir =>
		{
			File.WriteAllText(Path.Combine(dir, "App_Code", "Broken.cs"), "public class Broken { public Broken() { throw new System.Exception(); } }");
			// firstpage gets the action class Broken, whose constructor throws, and the
			// registration page's action becomes Missing, a type that does not exist; the second
			// path reaches that page directly.
			File.WriteAllText(Path.Combine(dir, "PageControls.xml"), File.ReadAllText(Path.Combine(dir, "PageControls.xml")).Replace("<Page Name=\"firstpage\"", "<Page Name=\"firstpage\" action=\"Broken\"").Replace("FenriTroSite.RegistrationAction", "Missing"));
		}, "", "DispatchRequest.aspx?page=registrationJS");
		Assert.Contains("The ActionClass Broken could not be instantiated.", html);
		Assert.Contains("The type of Missing could not be found in the running assembly.", html);
		Assert.DoesNotContain("<form", html);
	}
}
