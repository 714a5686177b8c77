/*
 * Tails a local file by comparing its last write time between calls and, when that changed,
 * returning a stream positioned past the bytes earlier calls already covered. The byte offset and
 * the stored write time persist in inherited state from one GetLatest call to the next.
 */
using System;
using System.IO;

namespace FileWatcher
{
	public class LocalWatcher: BaseWatcher
	{
		public LocalWatcher (string location): base(location)
		{
			UrlType = UrlType.LOCAL;
		}

		public DateTime GetLastModified()
		{
			return LastModifiedSince;
		}

		#region IFileWatcher implementation

		public override Stream GetLatest()
		{
			Stream result = null;
			try {
				DateTime lastModified = new FileInfo (FileLocation).LastWriteTime;
				// Any change of the time counts as a modification, forward or back; an unchanged
				// file makes the method return null.
				bool isModified = lastModified != LastModifiedSince;
				if(isModified) {
					// ReadWrite sharing lets the writing process keep the file open; the caller
					// owns the returned stream and must dispose it.
					result = new FileStream (FileLocation, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
					LastModifiedSince = lastModified;

					// A file that shrank was truncated or rotated: it is read again from its start.
					if (ContentLength > result.Length)
						ContentLength = 0;

					// With offset 1000, length 1500 and Limit 100, the offset moves to 1400, so
					// only the last 100 bytes are read.
					if (Limit > 0 && (result.Length - ContentLength) > Limit) {
						ContentLength = result.Length - Limit;
					}

					result.Seek (ContentLength, SeekOrigin.Begin);
					ContentLength = result.Length;
					DownloadedContentLength += result.Length - result.Position;
				}
			}
			catch (Exception) {
				throw;
			}

			return result;
		}

		#endregion

	}
}
