/*
 * Downloads a file over HTTP and writes it to disk in 8 KiB chunks, raising ProgressChanged after
 * each chunk with the bytes written so far and the total size. The event runs synchronously on the
 * thread calling Download.
 */
using System;
using System.IO;
using System.Net;

namespace BRADEDEX.Utils.HttpUtils
{
    public delegate void DownloadProgressHandler(Object sender, DownloadEventArgs e);

    /// <summary>
    /// Event data for one progress report: bytes received so far and the expected total.
    /// </summary>
    public class DownloadEventArgs : EventArgs
    {
        long currentFileSize;
        long totalFileSize;

        public DownloadEventArgs(long currentFileSize, long totalFileSize)
        {
            this.currentFileSize = currentFileSize;
            this.totalFileSize = totalFileSize;
        }

        public long CurrentFileSize
        {
            get { return currentFileSize; }
        }

        public long TotalFileSize
        {
            get { return totalFileSize; }
        }
    }

    public class FileDownloader
    {
        private const int CHUNKSIZE = 8192;

        /// <summary>
        /// Wird ausgelöst, wenn ein Teil der Datei angekommen ist.
        /// </summary>
        public event DownloadProgressHandler ProgressChanged;

        /// <summary>
        /// Datei per HTTP herunterladen und stückweise in die Zieldatei schreiben.
        /// Fehler kommen als WebException heraus.
        /// </summary>
        /// <param name="url">Http-Adresse der Datei</param>
        /// <param name="file">Zieldatei</param>
        public void Download(string url, string file)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            // The target file is created or truncated only after a response arrives; a failure
            // while reading leaves it holding what was written so far.
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (Stream input = response.GetResponseStream())
            using (FileStream output = new FileStream(file, FileMode.Create, FileAccess.Write))
            {
                // ContentLength is -1 when the server sends no length; the total is then reported
                // as the current count, so a listener sees 100 percent on every chunk.
                long total = response.ContentLength;
                long current = 0;
                byte[] buffer = new byte[CHUNKSIZE];
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, read);
                    current += read;
                    if (ProgressChanged != null)
                    {
                        ProgressChanged(this, new DownloadEventArgs(current, total < 0 ? current : total));
                    }
                }
            }
        }
    }
}
