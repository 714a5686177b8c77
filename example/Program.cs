using System;
using System.IO;
using System.Threading;

namespace FileWatcher.Example
{
	/// <summary>
	/// Tails a path, an http(s) URL or an ssh URL: dotnet run --project example -- LOCATION [LIMIT]
	/// </summary>
	class Program
	{
		static void Main (string[] args)
		{
			if (args.Length == 0) {
				Console.Error.WriteLine ("usage: dotnet run --project example -- LOCATION [LIMIT]");
				return;
			}

			BaseWatcher watcher = FileWatcherFactory.Create (args [0]);
			if (args.Length > 1)
				watcher.Limit = long.Parse (args [1]);
			if (watcher is SshWatcher)
				((SshWatcher) watcher).Connect ();

			Stream output = Console.OpenStandardOutput ();
			while (true) {
				// A null means nothing new since the previous call.
				using (Stream latest = watcher.GetLatest ()) {
					if (latest != null)
						latest.CopyTo (output);
				}
				output.Flush ();
				Thread.Sleep (1000);
			}
		}
	}
}
