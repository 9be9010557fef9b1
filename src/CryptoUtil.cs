using System.Security.Cryptography;
using System.Text;

/// <summary>
/// AES (CBC, PKCS7) for the bundled data. The key is the SHA-256 of the key string and the IV the
/// MD5 of the IV string, both as UTF-8.
/// </summary>
public class CryptoUtil
{
	public static byte[] Decrypt(byte[] src, string key, string iv)
	{
		using (var aes = Aes.Create())
		{
			aes.Mode = CipherMode.CBC;
			aes.Padding = PaddingMode.PKCS7;
			aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
			aes.IV = MD5.HashData(Encoding.UTF8.GetBytes(iv));
			using (var decryptor = aes.CreateDecryptor())
			{
				return decryptor.TransformFinalBlock(src, 0, src.Length);
			}
		}
	}
}
