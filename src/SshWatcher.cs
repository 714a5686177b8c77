/*
 * Follows a remote file over SSH by running shell commands. The constructor parses user, password,
 * host, port and path from an ssh URL, Connect opens the session, and each GetLatest asks wc -c
 * for the byte size and tail -c for the new bytes. Connect must be called before GetLatest or
 * Disconnect, since both use the client it creates. The offset reached by earlier calls lives in
 * the inherited ContentLength.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Renci.SshNet;
using System.Security;

namespace FileWatcher
{
	public class SshWatcher: BaseWatcher
	{
		private SshClient sshClient = null;

		public SshWatcher(string url): base(url)
		{
			UrlType = UrlType.SSH;

			Match match = Regex.Match (url, urlPattern);

			if (match.Success && match.Groups.Count == 7) {
				CompleteUrl = match.Groups [0].Value;
				Username = match.Groups [2].Value;
				Password = SecurityUtils.ToSecureString (match.Groups [3].Value);
				Host = match.Groups [4].Value;
				Port = int.Parse (match.Groups [5].Value);
				FileLocation = match.Groups [6].Value;
			} else
				throw new Exception ("Malformed url format");
		}

		public string Username { get; private set; }
		public SecureString Password { get; set; }
		public string Host { get; private set; }
		public int Port { get; private set; }
		public string CompleteUrl { get; private set; }
		public string ProxyHost {get; set;}
		public int ProxyPort {get; set;}
		public string ProxyUsername {get; set;}
		public string ProxyPassword {get; set;}

		private const string commandTail = "tail -c {1} {0}"; // tail command
		private const string commandWc = "wc -c < {0}"; // word count command
		private const string urlPattern = @"(ssh://)([^:]*):?([^@]*)@([^:]*):(\d+)*/(.*$)"; // ssh url pattern

		public string GetSafeUrl ()
		{
			return Regex.Replace (CompleteUrl, urlPattern, @"$1$2@$4:$5/$6");
		}

		public void Connect (bool useProxy = false)
		{
			// The proxy type is Http only when requested; the proxy fields are passed either way.
			ProxyTypes proxyType = useProxy?ProxyTypes.Http:ProxyTypes.None;
			ConnectionInfo connInfo = new PasswordConnectionInfo (Host, Port, Username, System.Text.Encoding.UTF8.GetBytes (SecurityUtils.ToInsecureString(Password)), proxyType, ProxyHost, ProxyPort, ProxyUsername, ProxyPassword);

			sshClient = new SshClient (connInfo);

			sshClient.Connect ();
		}

		public void Disconnect()
		{
			sshClient.Disconnect ();
		}

		private static string QuoteArgument (string value)
		{
			// Single quotes stop the remote shell from expanding the path; an embedded quote, as
			// in a'b, becomes 'a'\''b'.
			return "'" + (value ?? string.Empty).Replace ("'", "'\\''") + "'";
		}

		#region IFileWatcher implementation

		public override Stream GetLatest()
		{
			SshCommand cmd = sshClient.RunCommand (string.Format(commandWc, QuoteArgument (FileLocation)));

			long contentLength = long.Parse (cmd.Result);
			// The value parsed from cmd.Result is the byte count printed by wc; the difference is
			// how much the file grew past the stored offset.
			long resultLength = contentLength - ContentLength;

			// With offset 1000, size 1500 and Limit 100, resultLength 500 is capped to 100, so
			// tail returns only the last 100 bytes.
			if (Limit > 0 && Limit < resultLength) {
				resultLength = Limit;
			}

			MemoryStream resultStream = null;

			// No growth, or a size at or below the offset, returns null without running tail.
			if (resultLength > 0) {

				resultStream = new MemoryStream ();
				StreamWriter writer = new StreamWriter (resultStream);

				cmd = sshClient.RunCommand (string.Format (commandTail, QuoteArgument (FileLocation), resultLength));

				string resultText = cmd.Result;
				// The offset advances only when tail printed something, so an empty read is
				// retried on the next call.
				if (resultText.Length > 0) {
					ContentLength = contentLength;
					DownloadedContentLength += resultText.Length;
				}

				writer.Write (resultText);
				writer.Flush ();

				// Rewound so the caller reads the written text from its start.
				resultStream.Position = 0;
			}

			return resultStream;
		}

		#endregion
	}
}
