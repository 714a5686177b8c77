/*
 * Contract shared by every watcher: one call fetches the file's latest content.
 */
using System.IO;

namespace FileWatcher
{
	public interface IFileWatcher
	{
		Stream GetLatest();
	}
}
