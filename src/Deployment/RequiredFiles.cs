/*
 * Describes one file entry of the manifest as XML elements, all kept as strings; the client
 * converts Restart with Convert.ToBoolean and Size with Convert.ToInt64, and compares Md5 with the
 * local hash ignoring case.
 */
using System;
using System.Xml.Serialization;
using System.Collections;

namespace BRADEDEX.Deployment
{
    public class RequiredFiles
    {
        [XmlElement("Name")]
        public string s_name;
        [XmlElement("Location")]
        public string s_location;
        [XmlElement("Version")]
        public string s_version;
        [XmlElement("Description")]
        public string s_description;
        [XmlElement("Restart")]
        public string s_restart;
        [XmlElement("Size")]
        public string s_size;
        [XmlElement("Md5")]
        public string s_md5;
        private ArrayList listData;

        public RequiredFiles()
        {
            listData = new ArrayList();
        }

        public RequiredFiles(string Name)
        {
            listData = new ArrayList();
            s_name = Name;
        }
    }
}
