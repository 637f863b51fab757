// Stand-in for the backend program that starts VidInfo; the real backend is outside this project.
// Given a plain path and a mode, it encrypts "||MCM||" + path the way VidInfo's SecureNew reads
// it, starts VidInfo.exe under mono with the two arguments, and passes on its standard output.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Backend
{
    public static class Backend
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("Usage: mono Backend.exe <video path> <mode>");
                return 2;
            }
            Console.Write(Run(args[0], args[1]));
            return 0;
        }

        public static string Run(string path, string mode)
        {
            return Start(Encrypt("||MCM||" + path), mode);
        }

        /// <summary>
        /// Base64 of AES-256 (CBC, PKCS7) over the UTF-8 text; the key is PBKDF2 of the passphrase
        /// with SHA1 over 7 rounds, and the salt and IV are the ones SecureNew holds.
        /// </summary>
        public static string Encrypt(string plainText)
        {
            using (Rfc2898DeriveBytes password = new Rfc2898DeriveBytes("CHANGE_ME_PASSPHRASE", Encoding.ASCII.GetBytes("VidInfo.Salt"), 7, HashAlgorithmName.SHA1))
            using (RijndaelManaged symmetricKey = new RijndaelManaged { Mode = CipherMode.CBC, Padding = PaddingMode.PKCS7 })
            using (ICryptoTransform encryptor = symmetricKey.CreateEncryptor(password.GetBytes(256 / 8), Encoding.ASCII.GetBytes("VidInfo.InitVect")))
            {
                byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length));
            }
        }

        /// <summary>
        /// Starts VidInfo.exe, found beside this program, with the arguments as given.
        /// </summary>
        public static string Start(params string[] args)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VidInfo.exe");
            ProcessStartInfo info = new ProcessStartInfo("mono", string.Join(" ", new[] { exe }.Concat(args).Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8
            };
            using (Process p = Process.Start(info))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }
    }
}
