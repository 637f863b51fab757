using System;
using System.Security.Cryptography;
using System.Text;

namespace VidInfo
{
    /// <summary>
    /// Reads the argument that the backend encrypted: Base64 of AES (Rijndael, CBC, PKCS7) over
    /// the UTF-8 text, with a key of keySize bits derived from the passphrase by PBKDF2 (the named
    /// hash, passwordIterations rounds, this class's salt) and this class's IV.
    /// </summary>
    public static class SecureNew
    {
        private const string SaltValue = "VidInfo.Salt";
        private const string InitVector = "VidInfo.InitVect";

        /// <summary>
        /// Throws when the text is not such cipher text.
        /// </summary>
        public static string Decrypt(string cipherText, string hashAlgorithm, int passwordIterations, string passPhrase, int keySize)
        {
            byte[] cipherBytes = Convert.FromBase64String(cipherText);
            using (Rfc2898DeriveBytes password = new Rfc2898DeriveBytes(passPhrase, Encoding.ASCII.GetBytes(SaltValue), passwordIterations, new HashAlgorithmName(hashAlgorithm)))
            using (RijndaelManaged symmetricKey = new RijndaelManaged { Mode = CipherMode.CBC, Padding = PaddingMode.PKCS7 })
            using (ICryptoTransform decryptor = symmetricKey.CreateDecryptor(password.GetBytes(keySize / 8), Encoding.ASCII.GetBytes(InitVector)))
            {
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length));
            }
        }
    }
}
