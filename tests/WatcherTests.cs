using System;
using System.IO;
using System.Net;
using System.Text;
using FileWatcher;
using Xunit;

namespace FileWatcher.Tests
{
	/// <summary>
	/// Runs against the nginx and sshd that tests/run starts on 127.0.0.1 and names in FW_* variables.
	/// </summary>
	public class WatcherTests
	{
		static readonly string Www = Environment.GetEnvironmentVariable ("FW_WWW");
		static readonly string User = Environment.GetEnvironmentVariable ("FW_USER");
		static readonly string Password = Environment.GetEnvironmentVariable ("FW_PASSWORD");
		static readonly string HttpBase = "http://127.0.0.1:" + Environment.GetEnvironmentVariable ("FW_HTTP_PORT") + "/";
		static readonly string SshBase = "ssh://" + User + ":" + Password + "@127.0.0.1:" + Environment.GetEnvironmentVariable ("FW_SSH_PORT") + "/";

		static string Read (Stream stream)
		{
			if (stream == null)
				return null;
			using (var reader = new StreamReader (stream))
				return reader.ReadToEnd ();
		}

		// Moves the write time on by a second each time, as nginx's Last-Modified has one-second resolution.
		static void Append (string path, string text)
		{
			DateTime next = File.Exists (path) ? File.GetLastWriteTimeUtc (path).AddSeconds (1) : new DateTime (2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			File.AppendAllText (path, text);
			File.SetLastWriteTimeUtc (path, next);
		}

		[Fact]
		public void FactoryPicksTheWatcherForTheLocation ()
		{
			Assert.Equal (UrlType.LOCAL, Assert.IsType<LocalWatcher> (FileWatcherFactory.Create ("/var/log/app.log")).UrlType);
			Assert.Equal (UrlType.HTTP, Assert.IsType<HttpWatcher> (FileWatcherFactory.Create ("http://127.0.0.1/app.log")).UrlType);
			Assert.IsType<HttpWatcher> (FileWatcherFactory.Create ("https://127.0.0.1/app.log"));
			Assert.Equal (UrlType.SSH, Assert.IsType<SshWatcher> (FileWatcherFactory.Create ("ssh://u:p@127.0.0.1:22//var/log/app.log")).UrlType);
		}

		[Fact]
		public void LocalWatcherReturnsOnlyWhatWasAdded ()
		{
			string path = Path.Combine (Www, "local.log");
			Append (path, "first\n");
			BaseWatcher watcher = FileWatcherFactory.Create (path);
			Assert.Equal ("first\n", Read (watcher.GetLatest ()));
			Assert.Null (watcher.GetLatest ());
			Append (path, "second\n");
			Assert.Equal ("second\n", Read (watcher.GetLatest ()));
			watcher.Limit = 4;
			Append (path, "third\n");
			Assert.Equal ("ird\n", Read (watcher.GetLatest ()));
			Assert.Throws<FileNotFoundException> (() => FileWatcherFactory.Create (path + ".missing").GetLatest ());
		}

		[Fact]
		public void HttpWatcherReadsRangesFromNginx ()
		{
			string path = Path.Combine (Www, "http.log");
			Append (path, "0123456789\n");
			BaseWatcher watcher = FileWatcherFactory.Create (HttpBase + "http.log");
			Assert.Equal ("0123456789\n", Read (watcher.GetLatest ()));
			Assert.Null (watcher.GetLatest ());
			Append (path, "ab\n");
			Assert.Equal ("ab\n", Read (watcher.GetLatest ()));

			watcher.Limit = 4;
			Append (path, "xy\n");
			Assert.Equal ("xy\n", Read (watcher.GetLatest ()));
			Append (path, "long line\n");
			Assert.Equal ("ine\n", Read (watcher.GetLatest ()));
			Append (path, "z\n");
			Assert.Equal ("z\n", Read (watcher.GetLatest ()));

			File.WriteAllText (Path.Combine (Www, "private", "secret.log"), "secret\n");
			var guarded = (HttpWatcher) FileWatcherFactory.Create (HttpBase + "private/secret.log");
			var denied = Assert.Throws<WebException> (() => guarded.GetLatest ());
			Assert.Equal (HttpStatusCode.Unauthorized, ((HttpWebResponse) denied.Response).StatusCode);
			guarded.Credentials = new NetworkCredential (User, Password);
			Assert.Equal ("secret\n", Read (guarded.GetLatest ()));
		}

		[Fact]
		public void SshWatcherTailsThroughSshd ()
		{
			var parsed = new SshWatcher ("ssh://bob:secret@example.org:2200//var/log/app.log");
			Assert.Equal ("bob", parsed.Username);
			Assert.Equal ("example.org", parsed.Host);
			Assert.Equal (2200, parsed.Port);
			Assert.Equal ("/var/log/app.log", parsed.FileLocation);
			Assert.Equal ("ssh://bob@example.org:2200//var/log/app.log", parsed.GetSafeUrl ());
			Assert.Throws<Exception> (() => new SshWatcher ("ssh://bob@example.org"));

			string path = Path.Combine (Www, "ssh.log");
			Append (path, "one\n");
			var watcher = (SshWatcher) FileWatcherFactory.Create (SshBase + path);
			watcher.Connect ();
			Assert.Equal ("one\n", Read (watcher.GetLatest ()));
			Append (path, "two\n");
			Assert.Equal ("two\n", Read (watcher.GetLatest ()));
			Assert.Null (watcher.GetLatest ());
			watcher.Limit = 4;
			Append (path, "three\n");
			Assert.Equal ("ree\n", Read (watcher.GetLatest ()));
			watcher.Disconnect ();
			Assert.ThrowsAny<Exception> (() => watcher.GetLatest ());
		}

		[Fact]
		public void SecurityUtilsProtectsAPassword ()
		{
			string stored = SecurityUtils.EncryptString (SecurityUtils.ToSecureString ("pa55word"));
			Assert.DoesNotContain ("pa55word", Encoding.Unicode.GetString (Convert.FromBase64String (stored)));
			Assert.Equal ("pa55word", SecurityUtils.ToInsecureString (SecurityUtils.DecryptString (stored)));
			Assert.Equal (0, SecurityUtils.DecryptString (Convert.ToBase64String (Encoding.Unicode.GetBytes ("pa55word"))).Length);
		}
	}
}
