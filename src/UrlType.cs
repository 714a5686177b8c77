/*
 * Tags each watcher with the kind of location it reads.
 */
namespace FileWatcher
{
	public enum UrlType
	{
		LOCAL,
		HTTP,
		SSH
	};
}
