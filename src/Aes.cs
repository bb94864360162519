using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// The save files' cipher: AES with this class's own neutral key and IV, giving Base64 text.
/// new Aes() makes the shared instance.
/// </summary>
public class Aes {
	public static Aes instance;
	static readonly byte[] key = Encoding.ASCII.GetBytes("SaveSlotCipherKey-32-bytes-long!");
	static readonly byte[] iv = Encoding.ASCII.GetBytes("SaveSlotCipherIV");

	public Aes() {
		instance = this;
	}

	public string Encrypt(string text) {
		return Convert.ToBase64String(Crypt(Encoding.UTF8.GetBytes(text), true));
	}

	public string Decrypt(string text) {
		return Encoding.UTF8.GetString(Crypt(Convert.FromBase64String(text), false));
	}

	static byte[] Crypt(byte[] data, bool encrypt) {
		using (System.Security.Cryptography.Aes aes = System.Security.Cryptography.Aes.Create())
		using (ICryptoTransform transform = encrypt ? aes.CreateEncryptor(key, iv) : aes.CreateDecryptor(key, iv))
			return transform.TransformFinalBlock(data, 0, data.Length);
	}
}
