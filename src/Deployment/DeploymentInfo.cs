/*
 * Maps the deployment.xml manifest, whose root is DownloadInfo, onto an object through
 * XmlSerializer: format version, product name, release version, download link and one
 * RequiredFiles element per file. The entries live in an ArrayList that the requiredfiles property
 * exposes as an array.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Collections;

namespace BRADEDEX.Deployment
{
    // Struktur der XML-Datei bzgl der benötigten Dateien
    [XmlRoot("DownloadInfo")]
    public class DeploymentInfo
    {
        [XmlElement("FileVersion")]
        public string s_fileversion;
        [XmlElement("ProductName")]
        public string s_productname;
        [XmlElement("ReleaseVersion")]
        public string s_releaseversion;
        [XmlElement("DownloadLink")]
        public string s_downloadlink;
        private ArrayList listData;

        public DeploymentInfo()
        {
            listData = new ArrayList();
        }

        [XmlElement("RequiredFiles")]
        public RequiredFiles[] requiredfiles
        {
            get
            {
                // Each read builds a new array, so changes to the returned array do not reach the
                // list, and every requiredfiles[i] access in a loop copies it again.
                RequiredFiles[] d_array = new RequiredFiles[listData.Count];
                listData.CopyTo(d_array);
                return d_array;
            }
            set
            {
                // A null assignment is ignored and the current entries are kept.
                if (value == null) return;
                listData.Clear();
                foreach (RequiredFiles d in value)
                {
                    listData.Add(d);
                }
            }
        }

        /// <summary>
        /// Returns the index at which ArrayList.Add stored the entry.
        /// </summary>
        public int AddRequiredFile(RequiredFiles reqf)
        {
            return listData.Add(reqf);
        }
    }
}
