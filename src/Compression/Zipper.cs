using System;
using System.IO;
using System.IO.Compression;

namespace BRADEDEX.Compression
{
    public class Zipper
    {
        private string _s_ZipFile;
        private string _s_Directory;

        /// <summary>
        /// Zipper initialisieren
        /// </summary>
        /// <param name="zipFile">Pfad der Zip-Datei</param>
        /// <param name="directory">Verzeichnis, in das entpackt wird</param>
        public Zipper(string zipFile, string directory)
        {
            _s_ZipFile = zipFile;
            _s_Directory = directory;
        }

        /// <summary>
        /// Einen Eintrag der Zip-Datei in das Verzeichnis entpacken (vorhandene Datei wird überschrieben).
        /// </summary>
        /// <param name="name">Name des Eintrags</param>
        /// <returns>false, wenn Zip-Datei oder Eintrag fehlen</returns>
        public bool UnCompressFile(string name)
        {
            if (!File.Exists(_s_ZipFile)) return false;
            using (ZipArchive archive = new ZipArchive(new FileStream(_s_ZipFile, FileMode.Open, FileAccess.Read), ZipArchiveMode.Read))
            {
                ZipArchiveEntry entry = archive.GetEntry(name);
                if (null == entry) return false;
                Directory.CreateDirectory(_s_Directory);
                using (Stream input = entry.Open())
                using (FileStream output = new FileStream(Path.Combine(_s_Directory, name), FileMode.Create, FileAccess.Write))
                {
                    input.CopyTo(output);
                }
            }
            return true;
        }
    }
}
