using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts a site folder with the README's start command (start.sh) and stops it on Dispose.
public class Site : IDisposable
{
	public static readonly string Root = FindRoot();
	static int nextPort = 18080;
	readonly Process process;
	public readonly int Port;
	readonly string dataDir = Path.Combine(Path.GetTempPath(), "fenritro-db-" + Guid.NewGuid().ToString("N"));

	public Site() : this(Path.Combine(Root, "site")) { }

	internal Site(string siteDir)
	{
		Port = Interlocked.Add(ref nextPort, 10);
		var info = new ProcessStartInfo("bash", Path.Combine(Root, "start.sh")) { UseShellExecute = false };
		info.EnvironmentVariables["SITE_DIR"] = siteDir;
		info.EnvironmentVariables["PORT"] = Port.ToString();
		info.EnvironmentVariables["DATA_DIR"] = dataDir;
		process = Process.Start(info);
		var deadline = DateTime.Now.AddSeconds(120);
		while (true)
		{
			try { new Browser(this).Get("displayCentral.aspx"); return; }
			catch (Exception) when (DateTime.Now < deadline && !process.HasExited) { Thread.Sleep(500); }
		}
	}

	// A copy of site/ whose files are changed by edit, for the error paths.
	public static string CopyOfSite(Action<string> edit)
	{
		string dir = Path.Combine(Path.GetTempPath(), "fenritro-site-" + Guid.NewGuid().ToString("N"));
		foreach (string file in Directory.GetFiles(Path.Combine(Root, "site"), "*", SearchOption.AllDirectories))
		{
			string target = dir + file.Substring(Path.Combine(Root, "site").Length);
			Directory.CreateDirectory(Path.GetDirectoryName(target));
			File.Copy(file, target);
		}
		edit(dir);
		return dir;
	}

	static string FindRoot()
	{
		string dir = AppDomain.CurrentDomain.BaseDirectory;
		while (!File.Exists(Path.Combine(dir, "start.sh")))
			dir = Path.GetDirectoryName(dir.TrimEnd('/'));
		return dir;
	}

	// Runs sql on the site's MariaDB database and gives back the rows, tab-separated.
	public string Query(string sql)
	{
		var info = new ProcessStartInfo("mariadb", "--socket=" + dataDir + "/mariadb.sock -u root -N FenriTro") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
		using (var mariadb = Process.Start(info))
		{
			mariadb.StandardInput.Write(sql);
			mariadb.StandardInput.Close();
			return mariadb.StandardOutput.ReadToEnd().Trim();
		}
	}

	public void Dispose()
	{
		Process.Start("kill", "-TERM " + process.Id).WaitForExit();
		process.WaitForExit(30000);
		Directory.Delete(dataDir, true);
	}
}

// One user's session: keeps the cookies and the last page's form fields.
public class Browser
{
	readonly Site site;
	public readonly CookieContainer Cookies = new CookieContainer();
	readonly HttpClient client;
	public string Html;
	public HttpResponseMessage Response;

	public Browser(Site site)
	{
		this.site = site;
		client = new HttpClient(new HttpClientHandler { CookieContainer = Cookies });
	}

	string Url(string path) { return "http://127.0.0.1:" + site.Port + "/" + path; }

	// Walks the path from the default page to registrationJS and registers.
	public string Register(string login, string email)
	{
		Get("");
		Click("welcome$start");
		return Click("registration$register", "registration$login", login, "registration$email", email);
	}

	public string Get(string path)
	{
		return Read(client.GetAsync(Url(path)).Result);
	}

	// Posts the form back, as a click on the button named button, with the given inputs.
	public string Click(string button, params string[] inputs)
	{
		var fields = new Dictionary<string, string>();
		foreach (Match m in Regex.Matches(Html, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
			fields[m.Groups[1].Value] = WebUtility.HtmlDecode(m.Groups[2].Value);
		fields[button] = "click";
		for (int i = 0; i < inputs.Length; i += 2)
			fields[inputs[i]] = inputs[i + 1];
		return Read(client.PostAsync(Url("displayCentral.aspx"), new FormUrlEncodedContent(fields)).Result);
	}

	string Read(HttpResponseMessage response)
	{
		Response = response.EnsureSuccessStatusCode();
		Html = response.Content.ReadAsStringAsync().Result;
		return Html;
	}

	// The debug footer's XML context, decoded.
	public string Context { get { return WebUtility.HtmlDecode(Regex.Match(Html, "&lt;context&gt;.*&lt;/context&gt;", RegexOptions.Singleline).Value); } }
}
