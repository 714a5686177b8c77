/*
 * Wraps strings in SecureString and protects them at rest with the platform data protection API,
 * tied to the current user account and a fixed entropy value. EncryptString turns a SecureString
 * into Base64 of the protected Unicode bytes, and DecryptString reverses that chain step by step.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace FileWatcher
{
	public class SecurityUtils
	{
		/// <summary>
		/// Decryption needs the same entropy bytes that encryption used; changing them makes every
		/// stored value unreadable.
		/// </summary>
		private static byte[] entropy = Encoding.Unicode.GetBytes("RalveRexFileWatcher");


		/// <summary>
		/// See https://msdn.microsoft.com/en-us/library/system.security.cryptography.protecteddata.aspx
		/// </summary>
		public static string EncryptString(SecureString input)
		{
			return Convert.ToBase64String(
				ProtectedData.Protect(
					Encoding.Unicode.GetBytes(ToInsecureString(input)),
					entropy,
					DataProtectionScope.CurrentUser));
		}

		public static SecureString DecryptString(string encryptedData)
		{
			try
			{
				byte[] decryptedData = ProtectedData.Unprotect(
					Convert.FromBase64String(encryptedData),
					entropy,
					DataProtectionScope.CurrentUser);
				return ToSecureString(Encoding.Unicode.GetString(decryptedData));
			}
			catch
			{
				return new SecureString();
			}
		}

		public static SecureString ToSecureString(string input)
		{
			SecureString secure = new SecureString();
			foreach (char c in input)
			{
				secure.AppendChar(c);
			}
			// Read-only, so holders of the result cannot append to or change the secret.
			secure.MakeReadOnly();
			return secure;
		}

		public static string ToInsecureString(SecureString input)
		{
			string returnValue = string.Empty;
			IntPtr ptr = Marshal.SecureStringToBSTR(input);
			try
			{
				returnValue = Marshal.PtrToStringBSTR(ptr);
			}
			finally
			{
				// Zeroes the unmanaged copy even if the conversion throws; the returned managed
				// string still stays in memory.
				Marshal.ZeroFreeBSTR(ptr);
			}
			return returnValue;
		}
	}
}
