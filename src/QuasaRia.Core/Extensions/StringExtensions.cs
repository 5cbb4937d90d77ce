/*
 * String helpers for joining while skipping blanks, fixed-length splitting, slicing around a
 * substring, finding duplicates and making unique numbered names. Also includes AES encryption and
 * decryption keyed from a passphrase, and salted SHA-512 hashing. The four slicing methods share
 * two private routines that take the search function, IndexOf or LastIndexOf, as a parameter.
 */
namespace QuasaRia.Core.Extensions
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Security.Cryptography;
	using System.Text;

	public static class StringExtensions
	{
		/// <summary>
		/// Key length in bits; divided by 8, it requests 32 derived bytes, which selects AES-256.
		/// </summary>
		private const int KeySize = 256;

		/// <summary>
		/// For example, {"a", " ", null, "b"} joins to "a, b".
		/// </summary>
		public static string JoinNonNullOrWhitespace(this IEnumerable<string> strings, string separator = ", ")
		{
			return String.Join(separator, strings.Where(s => !String.IsNullOrWhiteSpace(s)));
		}

		public static string JoinNonNullOrWhitespace(this IEnumerable<object> strings, string separator)
		{
			// Drops nulls and any object whose ToString text is blank.
			return string.Join(separator, strings.Where(s => s != null && !string.IsNullOrWhiteSpace(s.ToString())));
		}

		/// <summary>
		/// Lazy iterator that does nothing until enumerated. "abcdefg" with length 3 yields "abc",
		/// "def", "g"; an empty string yields nothing.
		/// </summary>
		public static IEnumerable<string> SplitOnLength(this string input, int length)
		{
			int index = 0;
			while (index < input.Length)
			{
				if ((index + length) < input.Length)
				{
					yield return input.Substring(index, length);
				}
				else
				{
					yield return input.Substring(index);
				}
				index += length;
			}
		}

		public static string StringAfter(this string input, string toFind)
		{
			// A missing or blank toFind returns the input unchanged. "a=b=c" after "=" gives
			// "b=c"; after the last "=" it gives "c".
			return StringAfter(input, toFind, (i, f) => i.IndexOf(f));
		}

		public static string StringAfterLast(this string input, string toFind)
		{
			return StringAfter(input, toFind, (i, f) => i.LastIndexOf(f));
		}

		public static string StringBefore(this string input, string toFind)
		{
			return StringBefore(input, toFind, (i, f) => i.IndexOf(f));
		}

		public static string StringBeforeLast(this string input, string toFind)
		{
			return StringBefore(input, toFind, (i, f) => i.LastIndexOf(f));
		}

		public static void TrimEnd(this StringBuilder builder, int numCharacters)
		{
			// When the builder has fewer characters than requested, it is cleared instead of
			// throwing.
			if (builder.Length >= numCharacters)
			{
				builder.Remove(builder.Length - numCharacters, numCharacters);
			}
			else
			{
				builder.Clear();
			}
		}

		public static bool CaseInsensitiveEquals(this string first, string second)
		{
			return first.Equals(second, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Reports each duplicate once, spelled as its first repeated occurrence, and ignores
		/// nulls. Under the default ignore-case comparison, {"A","a","b","A"} gives ["a"].
		/// </summary>
		public static IEnumerable<string> FindDuplicates(this IEnumerable<string> collection, StringComparison comparisonType = StringComparison.OrdinalIgnoreCase)
		{
			var duplicates = new List<string>();
			var distinctList = new List<string>();

			foreach (var item in collection.Where(s => s != null))
			{
				if (distinctList.Any(s => s.Equals(item, comparisonType)))
				{
					if (!duplicates.Any(s => s.Equals(item, comparisonType)))
					{
						duplicates.Add(item);
					}
				}
				else
				{
					distinctList.Add(item);
				}
			}

			return duplicates;
		}

		public static string ReduceToAlphaNumerics(this string source)
		{
			// Null stays null, and Char.IsLetterOrDigit also keeps non-Latin letters and digits.
			return source != null ? new string(source.ToCharArray().Where(c => Char.IsLetterOrDigit(c)).ToArray()) : null;
		}

		public static string RemoveAllWhitespace(this string source)
		{
			return source != null ? new string(source.Where(c => !Char.IsWhiteSpace(c)).ToArray()) : null;
		}

		public static string GenerateAutoNumberedName(
			this string name,
			IEnumerable<string> existingItems,
			int maxNameLength = Int32.MaxValue)
		{
			if (name.Length > maxNameLength)
			{
				name = name.Substring(0, maxNameLength);
			}

			string itemName = name;
			int i = 1;
			// Matches existingItems exactly and case-sensitively. For example, with name "Item",
			// existing {"Item","Item1"} and limit 5, "Item1" is taken, so "Item2" is returned.
			while (existingItems.Any(ei => ei == itemName))  //Keep looking for an item name that does not already exist.
			{
				itemName = $"{name}{i}";
				if (itemName.Length > maxNameLength)
				{
					// Shortens the base name by the suffix's digit count so the result fits. With
					// limit 4, "Item" becomes "Ite1".
					string trimmedName = name.Substring(0, name.Length - i.ToString().Length);
					itemName = $"{trimmedName}{i}";
				}
				i++;
			}

			return itemName;
		}

		/// <summary>
		/// AES needs the IV to be one 16-byte block, and Encrypt and Decrypt must use the same
		/// bytes.
		/// </summary>
		private static readonly byte[] initVectorBytes = Encoding.ASCII.GetBytes("IV_PLACEHOLDER__");

		/// <summary>
		/// Ensures string symmetric internal security.
		/// </summary>
		public static string Encrypt(this string plainText, string passPhrase)
		{
			// With no salt, the key depends only on the passphrase, and Decrypt relies on deriving
			// the same bytes.
			using (var deriveBytes = new PasswordDeriveBytes(passPhrase, null))
			{
				byte[] keyBytes = deriveBytes.GetBytes(KeySize / 8);
				using (var aes = Aes.Create())
				{
					aes.Mode = CipherMode.CBC;
					aes.Key = keyBytes;
					aes.IV = initVectorBytes;
					using (var encryptor = aes.CreateEncryptor(aes.Key, aes.IV))
					{
						using (var memoryStream = new System.IO.MemoryStream())
						{
							using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
							{
								using (var streamWriter = new System.IO.StreamWriter(cryptoStream, Encoding.UTF8))
								{
									streamWriter.Write(plainText);
								}
								// ToArray runs after disposing the writer, which flushes the final
								// padded block through the crypto stream; ToArray still works on
								// the closed MemoryStream.
								return Convert.ToBase64String(memoryStream.ToArray());
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Ensures string symmetric internal security.
		/// </summary>
		public static string Decrypt(this string cipherText, string passPhrase)
		{
			// Expects Base64 text made by Encrypt. A different passphrase derives a different key,
			// so decryption throws or returns garbled text.
			byte[] cipherTextBytes = Convert.FromBase64String(cipherText);
			using (var deriveBytes = new PasswordDeriveBytes(passPhrase, null))
			{
				byte[] keyBytes = deriveBytes.GetBytes(KeySize / 8);
				using (var aes = Aes.Create())
				{
					aes.Mode = CipherMode.CBC;
					aes.Key = keyBytes;
					aes.IV = initVectorBytes;
					using (var decryptor = aes.CreateDecryptor(aes.Key, aes.IV))
					{
						using (var memoryStream = new System.IO.MemoryStream(cipherTextBytes))
						{
							using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
							{
								using (var streamReader = new System.IO.StreamReader(cryptoStream, Encoding.UTF8))
								{
									return streamReader.ReadToEnd();
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Prepends the salt before hashing, using the built-in default when the salt is blank, and
		/// returns 128 uppercase hex characters.
		/// </summary>
		public static string Sha512Hash(this string input, string salt = null)
		{
			const string defaultSalt = "SALT_PLACEHOLDER";

			if (String.IsNullOrWhiteSpace(salt))
			{
				salt = defaultSalt;
			}
			using (var sha = SHA512.Create())
			{
				return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(salt + input))).Replace("-", String.Empty);
			}
		}

		private static string StringAfter(string input, string toFind, Func<string, string, int> indexFunction)
		{
			var result = input;

			if (!string.IsNullOrWhiteSpace(toFind))
			{
				var index = indexFunction(input, toFind);
				if (index != -1)
				{
					result = input.Substring(index + toFind.Length);
				}
			}
			return result;
		}

		private static string StringBefore(string input, string toFind, Func<string, string, int> indexFunction)
		{
			var result = input;

			if (!string.IsNullOrWhiteSpace(toFind))
			{
				var index = indexFunction(input, toFind);
				if (index != -1)
				{
					result = input.Substring(0, index);
				}
			}
			return result;
		}
	}
}
