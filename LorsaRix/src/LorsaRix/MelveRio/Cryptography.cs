using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace LorsaRix.MelveRio
{
	/// <summary>
	/// Class containing functions for cryptography
	/// so that they are reusable
	/// </summary>
	public class Cryptography
	{
		/// <summary>
		/// AES Key
		/// </summary>
		protected readonly byte[] key;

		/// <summary>
		/// AES Initalization vector
		/// </summary>
		protected readonly byte[] iv;
		
		/// <summary>
		/// Max buffer size to read from stream
		/// </summary>
		const int BufferSize = 512000;

		/// <summary>
		/// Size of keys in AES implementation
		/// </summary>
		protected readonly static int KeySize;

		/// <summary>
		/// Size of blocks in AES implementation
		/// </summary>
		protected readonly static int BlockSize;

		/// <summary>
		/// Setting this to true removes trailing equal signs from
		/// converted strings
		/// </summary>
		public static bool TrimTrailingEq = false;

		/// <summary>
		/// Converts a byte array to a string with Base64 encoding.
		/// If #TrimTrailingEq is true trailing equal signs are removed
		/// </summary>
		/// <param name="b">byte array to convert</param>
		/// <returns>base64 string converted from array</returns>
		static string ToBStr(byte[] b)
		{
			if (TrimTrailingEq)
				return RegexCaptures.ExtractOne("^([^=]+)=*$", Convert.ToBase64String(b));
			return Convert.ToBase64String(b);
		}

		/// <summary>
		/// Static constructor - initializes the key and vector size constants.
		/// </summary>
		static Cryptography()
		{
			using var aes = new AesCryptoServiceProvider();
			KeySize = aes.KeySize / 8;
			BlockSize = aes.BlockSize / 8;
		}

		/// <summary>
		/// Creates an instance of the Crypthography class.
		/// Converts the provided password to a AES key and
		/// the provided iv string to a AES iv.
		/// </summary>
		/// <param name="password">Password to use for AES</param>
		/// <param name="ivstring">stringrepresentstion of IV</param>
		public Cryptography(string password, string ivstring)
		{
			if (string.IsNullOrEmpty(password) || string.IsNullOrEmpty(ivstring))
			{
				throw new ArgumentException("Password and IV must be defined");
			}
			this.key = Pass2Key(password);
			this.iv = Desc2Iv(ivstring);
		}

		/// <summary>
		/// Converts a provided string to a AES key or iv of a
		/// certain size by repeating its UTF8 bytes.
		/// </summary>
		/// <param name="pass">string to convert to bytes</param>
		/// <param name="size">size in bytes of the output array</param>
		/// <returns>byte array containing the AES key or iv</returns>
		private static byte[] Str2Vec(string pass, int size)
		{
			var vec = new UTF8Encoding().GetBytes(pass + (size % pass.Length == 0 ? "," : ""));
			var authenticationBytes = new byte[size];
			for (int i = 0; i < authenticationBytes.Length; i++)
			{
				authenticationBytes[i] = vec[i % vec.Length];
			}
			return authenticationBytes;
		}
		/// <summary>
		/// Converts a preovided string into a AES key
		/// </summary>
		/// <param name="pass">string to convert to key</param>
		/// <returns>byte array containing AES key</returns>
		protected static byte[] Pass2Key(string pass) => Str2Vec(pass, KeySize);

		/// <summary>
		/// Converts a preovided string into a AES iv
		/// </summary>
		/// <param name="pass">string to convert to iv</param>
		/// <returns>byte array containing AES iv</returns>
		protected static byte[] Desc2Iv(string pass) => Str2Vec(pass, BlockSize);

		/// <summary>
		/// Returns the MD5 hash of a string.
		/// not used to hash passwords so no secrutiy isnt an issue
		/// as a cryptographic hash function is needed for speed
		/// </summary>
		/// <param name="input">string to convert to hash</param>
		/// <returns>string consisting of 128 bit integer in
		/// base64, trailing equal signs removed if #TrimTrailingEq is set</returns>
		public static string CalculateMD5Hash(string input)
		{
			byte[] hash;
			using (MD5 md5 = MD5.Create())
				hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));

			return ToBStr(hash);
		}

		/// <summary>
		/// Computes the MD5 hash from a file to detect file change
		/// </summary>
		/// <param name="fileName">path to file to hash</param>
		/// <returns>string consisting of 128 bit integer in
		/// base64, trailing equal signs removed if #TrimTrailingEq is set</returns>
		public static string GetMD5HashFromFile(string fileName)
		{
			byte[] retVal;
			using (var file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
			using (var md5 = new MD5CryptoServiceProvider())
				retVal = md5.ComputeHash(file);
			return ToBStr(retVal);
		}

		/// <summary>
		/// Computes an md5 hash of a stream.
		/// </summary>
		/// <param name="stream">stream to hash</param>
		/// <returns>string consisting of 128 bit integer in
		/// base64, trailing equal signs removed if #TrimTrailingEq is set</returns>
		public static string CalculateMD5Hash(Stream stream)
		{
			stream.Seek(0, SeekOrigin.Begin);
			byte[] retVal;
			using (var md5 = new MD5CryptoServiceProvider())
				retVal = md5.ComputeHash(stream);
			return ToBStr(retVal);
		}

		/// <summary>
		/// Encrypts a string using AES and the keys provided at
		/// initialization.
		/// </summary>
		/// <param name="input">string to Encrypt</param>
		/// <returns>encrypted string in base64, trailing equal signs
		/// removed if #TrimTrailingEq is set</returns>
		public string Encrypt(string input)
		{
			return Encrypt(input, key, iv);
		}

		/// <summary>
		/// Encrypts a string using AES with a provided password
		/// </summary>
		/// <param name="input">input to encrypt</param>
		/// <param name="pass">password to use</param>
		/// <param name="strIv">string the IV is derived from</param>
		/// <returns>encrypted string in base64, trailing equal signs
		/// removed if #TrimTrailingEq is set</returns>
		public static string Encrypt(string input, string pass, string strIv)
		{
			return Encrypt(input, Pass2Key(pass), Desc2Iv(strIv));
		}

		/// <summary>
		/// Encrypts a string with AES using the provided key and iv
		/// </summary>
		/// <param name="input">string to encrypt</param>
		/// <param name="localKey">AES key to use</param>
		/// <param name="localIv">AES iv to use</param>
		/// <returns>encrypted string in base64, trailing equal signs
		/// removed if #TrimTrailingEq is set</returns>
		protected static string Encrypt(string input, byte[] localKey, byte[] localIv)
		{
			if (string.IsNullOrEmpty(input))
			{
				return "";
			}
			using var memoryStream = new MemoryStream();
			using var aes = new AesCryptoServiceProvider();

			var encryptor = aes.CreateEncryptor(localKey, localIv);

			using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
			{
				var bytes = Encoding.UTF8.GetBytes(input);
				cryptoStream.Write(bytes, 0, bytes.Length);
				cryptoStream.FlushFinalBlock();
				return ToBStr(memoryStream.ToArray());
			}
		}
		/// <summary>
		/// Decrypts a string encrypted with AES using the keys provided
		/// at initialization. Throws a FormatException if the input is not
		/// valid base64 (trailing equal signs may be missing).
		/// </summary>
		/// <param name="input">string to decypt</param>
		/// <returns>decypted string</returns>
		public string Decrypt(string input)
		{
			return Decrypt(input, key, iv);
		}

		/// <summary>
		/// Decypts a string with AES using the provided password
		/// </summary>
		/// <param name="input">string to decypt</param>
		/// <param name="pass">password to use</param>
		/// <param name="strIv">string the IV is derived from</param>
		/// <returns>decypted string</returns>
		public static string Decrypt(string input, string pass, string strIv)
		{
			return Decrypt(input, Pass2Key(pass), Desc2Iv(strIv));
		}

		/// <summary>
		/// Decrypts a string with AES using the provided key and iv
		/// </summary>
		/// <param name="input">string to decrypt</param>
		/// <param name="localKey">AES key to use</param>
		/// <param name="localIv">AES iv to use</param>
		/// <returns>decypted string</returns>
		protected static string Decrypt(string input, byte[] localKey, byte[] localIv)
		{
			if (string.IsNullOrEmpty(input))
			{
				return "";
			}
			using var memoryStream = new MemoryStream(Convert.FromBase64String(input.PadRight(input.Length + (4 - input.Length % 4) % 4, '=')));
			using var aes = new AesCryptoServiceProvider();
			byte[] buffer;

			var decryptor = aes.CreateDecryptor(localKey, localIv);

			using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
			{
				buffer = new byte[memoryStream.Length];
				cryptoStream.ReadAtLeast(buffer, buffer.Length, false);
			}
			var retVal = Encoding.UTF8.GetString(buffer);
			int index = retVal.IndexOf('\0');
			if (index >= 0)
			{
				return retVal.Substring(0, index);
			}
			return retVal;
		}



		/// <summary>
		/// Encrypts a file with AES encryption on disk using
		/// the key and iv provided at initialization.
		/// </summary>
		/// <param name="path">path to file to encypt</param>
		/// <returns>number of bytes of the last read, 0 on completion</returns>
		/// <exception cref="FileNotFoundException">thrown when the selected file
		/// doesnt exist</exception>
		public int EncryptFile(string path)
		{
			return EncryptFile(path, key, iv);
		}

		/// <summary>
		/// Encrypts a file with AES encryption on disk using the
		/// provided password
		/// </summary>
		/// <param name="path">path to file to encypt</param>
		/// <param name="pass">password to use</param>
		/// <param name="strIv">string the IV is derived from</param>
		/// <returns>number of bytes of the last read, 0 on completion</returns>
		/// <exception cref="FileNotFoundException">thrown when the selected file
		/// doesnt exist</exception>
		public static int EncryptFile(string path, string pass, string strIv)
		{
			return EncryptFile(path, Pass2Key(pass), Desc2Iv(strIv));
		}

		/// <summary>
		/// Encrypts a file with AES encryption on disk using the
		/// provided key and iv.
		/// Encrypts the file in 512kB chunks in-place.
		/// </summary>
		/// <param name="path">path to file to encypt</param>
		/// <param name="localKey">AES key to use</param>
		/// <param name="localIv">AES iv to use</param>
		/// <returns>number of bytes of the last read, 0 on completion</returns>
		/// <exception cref="FileNotFoundException">thrown when the selected file
		/// doesnt exist</exception>
		public static int EncryptFile(string path, byte[] localKey, byte[] localIv)
		{
			if (!File.Exists(path))
			{
				throw new FileNotFoundException("File not found", path);
			}

			string temppath = path + "_toenc";
			File.Move(path, temppath);

			int ret;

			using (var inputFile = new FileStream(temppath, FileMode.Open, FileAccess.Read))
			{
				var fileOut = new FileStream(path, FileMode.Create, FileAccess.Write);
				using var aes = new AesCryptoServiceProvider();
				var encryptor = aes.CreateEncryptor(localKey, localIv);
				using var cryptoStream = new CryptoStream(fileOut, encryptor, CryptoStreamMode.Write);
				var bytes = new byte[BufferSize];
				ret = inputFile.Read(bytes, 0, BufferSize);
				while (ret > 0)
				{
					cryptoStream.Write(bytes, 0, ret);
					ret = inputFile.Read(bytes, 0, BufferSize);
				}
			}

			File.Delete(temppath);

			return ret;
		}

		/// <summary>
		/// Decrypts a file encrypted with AES using the
		/// key and iv provided at initialization.
		/// </summary>
		/// <param name="path">path to file to decypt</param>
		/// <returns>number of bytes of the last read, 0 on completion</returns>
		/// <exception cref="FileNotFoundException">thrown when the selected file
		/// doesnt exist</exception>
		public int DecryptFile(string path)
		{
			return DecryptFile(path, key, iv);
		}

		/// <summary>
		/// Decrypts a file encrypted with AES using the provided
		/// password.
		/// </summary>
		/// <param name="path">path to file to decypt</param>
		/// <param name="pass">password to use</param>
		/// <param name="strIv">string the IV is derived from</param>
		/// <returns>number of bytes of the last read, 0 on completion</returns>
		/// <exception cref="FileNotFoundException">thrown when the selected file
		/// doesnt exist</exception>
		public static int DecryptFile(string path, string pass, string strIv)
		{
			return DecryptFile(path, Pass2Key(pass), Desc2Iv(strIv));
		}

		/// <summary>
		/// Decrypts a file encrypted with AES using the provided key and iv
		/// </summary>
		/// <param name="path">path to file to decypt</param>
		/// <param name="localKey">AES key to use</param>
		/// <param name="localIv">AES iv to use</param>
		/// <returns>number of bytes of the last read, 0 on completion</returns>
		/// <exception cref="FileNotFoundException">thrown when the selected file
		/// doesnt exist</exception>
		private static int DecryptFile(string path, byte[] localKey, byte[] localIv)
		{
			if (!File.Exists(path))
			{
				throw new System.IO.FileNotFoundException("File not found", path);
			}

			string temppath = path + "_todec";
			File.Move(path, temppath);

			FileStream inputFile = new FileStream(temppath, FileMode.Open, FileAccess.Read);
			using var aes = new AesCryptoServiceProvider();
			var decryptor = aes.CreateDecryptor(localKey, localIv);

			int numBytes;
			using (var cryptoStream = new CryptoStream(inputFile, decryptor, CryptoStreamMode.Read))
			{
				using var fileOut = new FileStream(path, FileMode.Create, FileAccess.Write);
				var bytes = new byte[BufferSize];
				numBytes = cryptoStream.Read(bytes, 0, BufferSize);
				while (numBytes > 0)
				{
					fileOut.Write(bytes, 0, numBytes);
					numBytes = cryptoStream.Read(bytes, 0, BufferSize);
				}
				fileOut.Flush();
			}
			File.Delete(temppath);
			return numBytes;
		}

		/// <summary>
		/// Generates an AES Key with the build in random methods.
		/// </summary>
		/// <returns>byte array to use as an AES key</returns>
		public static byte[] GenerateKey()
		{
			using var aes = new AesCryptoServiceProvider();
			aes.GenerateKey();
			return aes.Key;
		}

		/// <summary>
		/// Generates an AES iv with the build in random methods.
		/// </summary>
		/// <returns>byte array to use as an AES iv</returns>
		public static byte[] GenerateIV()
		{
			using var aes = new AesCryptoServiceProvider();
			aes.GenerateIV();
			return aes.IV;
		}
	}
}
