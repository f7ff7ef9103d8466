// Replacement for the ZPlayerPrefs asset (encrypted PlayerPrefs), written for this game's calls.
// Names and values are stored AES-encrypted in PlayerPrefs under a key made from the password
// and the salt; each value carries an HMAC that hacker_safe reads check. Files that ship with
// the game are encrypted under a key made from the salt alone.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public static class ZPlayerPrefs
{
	const int TagLength = 32;

	static byte[] key;
	static byte[] fileKey;

	public static void Initialize(string password, string salt)
	{
		key = Derive(password, salt);
		fileKey = Derive(salt, salt);
	}

	static byte[] Derive(string password, string salt)
	{
		return Rfc2898DeriveBytes.Pbkdf2(password, Encoding.UTF8.GetBytes(salt), 1000, HashAlgorithmName.SHA256, 32);
	}

	static string StoredName(string name)
	{
		return Convert.ToBase64String(HMACSHA256.HashData(key, Encoding.UTF8.GetBytes(name)));
	}

	static byte[] Tag(string name, byte[] data)
	{
		return HMACSHA256.HashData(key, Encoding.UTF8.GetBytes(name).Concat(data).ToArray());
	}

	public static void SetInt(string name, int value)
	{
		byte[] data = Encrypt(key, value.ToString());
		PlayerPrefs.SetString(StoredName(name), Convert.ToBase64String(data.Concat(Tag(name, data)).ToArray()));
	}

	public static int GetInt(string name, int defaultValue, bool hacker_safe = false)
	{
		int value = defaultValue;
		try
		{
			byte[] stored = Convert.FromBase64String(PlayerPrefs.GetString(StoredName(name)));
			byte[] data = stored.SkipLast(TagLength).ToArray();
			if (!hacker_safe || CryptographicOperations.FixedTimeEquals(Tag(name, data), stored.TakeLast(TagLength).ToArray()))
			{
				value = int.Parse(Decrypt(key, data));
			}
		}
		catch (Exception)
		{
			// Not stored, or not readable: the default stands.
		}
		return value;
	}

	public static void Save()
	{
		PlayerPrefs.Save();
	}

	public static string decryptFileString(string text)
	{
		return Decrypt(fileKey, Convert.FromBase64String(text));
	}

	static byte[] Encrypt(byte[] secret, string plain)
	{
		using (Aes aes = Aes.Create())
		{
			aes.Key = secret;
			return aes.IV.Concat(aes.EncryptCbc(Encoding.UTF8.GetBytes(plain), aes.IV)).ToArray();
		}
	}

	static string Decrypt(byte[] secret, byte[] data)
	{
		using (Aes aes = Aes.Create())
		{
			aes.Key = secret;
			return Encoding.UTF8.GetString(aes.DecryptCbc(data.Skip(16).ToArray(), data.Take(16).ToArray()));
		}
	}
}
