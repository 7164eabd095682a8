/*
 * Carries one of three payloads for the deployment events, chosen by constructor: the outdated
 * file names for StartUpdate, the current file name for StartDownloadFile, or a percentage for
 * DownloadStateChanged. Fields the chosen constructor does not set stay null or 0.
 */
using System;

namespace BRADEDEX.Deployment
{
    public class DeploymentClientEventArgs:EventArgs
    {
        string[] files;
        int percent_done;
        string filename;

        public DeploymentClientEventArgs(string[] files)
        {
            // The array is stored by reference, not copied.
            this.files = files;
        }

        public DeploymentClientEventArgs(int percent_done)
        {
            this.percent_done = percent_done;
        }

        public DeploymentClientEventArgs(string filename)
        {
            this.filename = filename;
        }

        public string[] Files
        {
            get
            {
                return files;
            }
            set
            {
                files = value;
            }
        }

        public string FileName
        {
            get
            {
                return filename;
            }
            set
            {
                filename = value;
            }
        }

        public int PercentDone
        {
            get
            {
                return percent_done;
            }
            set
            {
                percent_done = value;
            }
        }
    }
}
