using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace BRADEDEX.Utils.FileHasher
{
    public class FileHasher
    {
        /// <summary>
        /// MD5-Prüfsumme einer Datei berechnen
        /// </summary>
        /// <param name="file">Pfad der Datei</param>
        /// <returns>Prüfsumme als 32 Hex-Ziffern in Kleinbuchstaben (wie md5sum)</returns>
        public static string GetMD5Hash(string file)
        {
            using (MD5 md5 = MD5.Create())
            using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read))
            {
                byte[] hash = md5.ComputeHash(fs);
                StringBuilder sb = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                {
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }
    }
}
