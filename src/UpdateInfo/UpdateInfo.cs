/*
 * Describes the index.xml of a firmware package as classes for XmlSerializer. An UpdateInfo root
 * holds countries, each country holds software entries for a version and hardware version, and
 * each entry lists firmware files. DeSerialize reads a whole file into this tree in one call.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BRADEDEX.UpdateInfo
{
    // Struktur der index.xml im Firmware-Paket
    [XmlRoot("UpdateInfo")]
    public class UpdateInfo
    {
        [XmlElement("Fileversion")]
        public int Fileversion;
        [XmlElement("Releasedate")]
        public DateTime Releasedate;
        /// <summary>
        /// XmlElement on a list means the Country elements repeat directly under the root without a
        /// wrapper element; the same holds for Software and Firmware.
        /// </summary>
        [XmlElement("Country")]
        public List<Country> Country = new List<Country>();

        /// <summary>
        /// index.xml in eine Instanz von UpdateInfo einlesen
        /// </summary>
        /// <param name="file">Pfad der index.xml</param>
        public static UpdateInfo DeSerialize(string file)
        {
            XmlSerializer xml_s = new XmlSerializer(typeof(UpdateInfo));
            // The using block closes the file even when Deserialize throws on malformed XML.
            using (TextReader tr = new StreamReader(file))
            {
                return (UpdateInfo)xml_s.Deserialize(tr);
            }
        }
    }

    public class Country
    {
        [XmlElement("Name")]
        public string Name;
        [XmlElement("DowngradeAllowed")]
        public bool DowngradeAllowed;
        /// <summary>
        /// Serials sit inside a SpecificSerials wrapper element as Serial items. Unlike the other
        /// lists, this one has no initializer.
        /// </summary>
        [XmlArray("SpecificSerials")]
        [XmlArrayItem("Serial")]
        public List<string> SpecificSerials;
        [XmlElement("Software")]
        public List<Software> Software = new List<Software>();
    }

    public class Software
    {
        // z.B. "01.05"
        [XmlElement("Version")]
        public string Version;
        // z.B. "10" für Hardware 1.0
        [XmlElement("Hardwareversion")]
        public string Hardwareversion;
        [XmlElement("Testversion")]
        public string Testversion;
        [XmlElement("Firmware")]
        public List<Firmware> Firmware = new List<Firmware>();
    }

    public class Firmware
    {
        [XmlElement("Name")]
        public string Name;
        [XmlElement("Language")]
        public string Language;
        [XmlElement("MD5")]
        public string MD5;
        [XmlElement("Comment")]
        public string Comment;
        // z.B. "01.00"
        [XmlElement("MinimumRequiredVersion")]
        public string MinimumRequiredVersion;
        [XmlElement("WithCost")]
        public bool WithCost;
    }
}
