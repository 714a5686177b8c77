using System;
using System.IO;

namespace FileWatcher
{
	/// <summary>
	/// Base for the local, HTTP and SSH watchers; ContentLength is the byte offset already
	/// returned, so each GetLatest call yields only what was added after it.
	/// </summary>
	public abstract class BaseWatcher: IFileWatcher
	{
		public string FileLocation { get; protected set; }
		public DateTime LastModifiedSince { get; protected set; }
		public UrlType UrlType { get; protected set; }
		/// <summary>
		/// Limit is the max amount of bytes to be retrieve from the providing file in case of
		/// its content has grown in much more bytes than expected.
		/// </summary>
		public long Limit { get; set; }
		public long DownloadedContentLength { get; protected set;}

		protected long ContentLength = 0L;

		protected BaseWatcher (string fileLocation)
		{
			FileLocation = fileLocation;
			LastModifiedSince = new DateTime ();
		}

		#region IFileWatcher implementation

		public abstract Stream GetLatest ();

		#endregion
	}
}
