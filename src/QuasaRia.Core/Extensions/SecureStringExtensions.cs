namespace QuasaRia.Core.Extensions
{
	using System;
	using System.Runtime.InteropServices;
	using System.Security;

	public static class SecureStringExtensions
	{
		/// <summary>
		/// Obtain the value stored in the <see cref="SecureString"/> in plain text
		/// (in an unsecure manner), allowing it to be read as a normal c# string.
		/// It is suggested that you protect calls to this method via a HasPermission block.
		/// </summary>
		public static string ConvertToUnsecureString(this SecureString securePassword)
		{
			if (securePassword == null)
				throw new ArgumentNullException(nameof(securePassword));

			// Starting at zero lets the finally block run safely if the allocation throws.
			var unmanagedString = IntPtr.Zero;
			try
			{
				unmanagedString = Marshal.SecureStringToGlobalAllocUnicode(securePassword);
				return Marshal.PtrToStringUni(unmanagedString);
			}
			finally
			{
				// Zeroes and frees the unmanaged copy; the returned managed string stays in
				// memory.
				Marshal.ZeroFreeGlobalAllocUnicode(unmanagedString);
			}
		}
	}
}
