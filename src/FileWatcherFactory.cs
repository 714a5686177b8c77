/*
 * Picks a watcher from the location's scheme: http or https locations are read over HTTP, ssh
 * locations over SSH, and anything else is treated as a local path.
 */
using System.Text.RegularExpressions;

namespace FileWatcher
{
	public class FileWatcherFactory
	{
		public static BaseWatcher Create(string file)
		{
			Regex httpRegex = new Regex (@"^https?://");
			Regex sshRegex = new Regex (@"^ssh://");

			BaseWatcher watcher;

			if (httpRegex.IsMatch (file))
				watcher = new HttpWatcher (file);
			else if (sshRegex.IsMatch(file))
				watcher = new SshWatcher (file);
			else
				watcher = new LocalWatcher (file);

			return watcher;
		}
	}
}
