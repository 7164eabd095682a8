/*
 * Converts access-point settings between a delimited byte record, SETTINGS_APN objects and an XML
 * list file. A record holds PLMN, APN, user and password separated by the ASCII unit separator
 * (31), with an optional fifth authentication-type field, and ends with the record separator (30).
 * The byte constructor parses a record and GetByteArray writes one back with all five fields.
 * DeSerialize builds objects from the XML list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Text;

namespace BRADEDEX.Devices
{
    class SETTINGS
    {
        protected static byte[] StringToByteArray(string str)
        {
            // Uses ASCII, which encodes non-ASCII characters as '?', so the byte count always
            // equals the character count that ByteArrayLength relies on.
            ASCIIEncoding enc = new ASCIIEncoding();
            return enc.GetBytes(str);
        }

        protected static string ByteArrayToString(byte[] arr)
        {
            ASCIIEncoding enc = new ASCIIEncoding();
            return enc.GetString(arr);
        }

        /// <summary>
        /// Array.Copy throws if index + length runs past the end of data.
        /// </summary>
        protected static T[] SubArray<T>(T[] data, int index, int length)
        {
            T[] result = new T[length];
            Array.Copy(data, index, result, 0, length);
            return result;
        }
    }

    [XmlRoot("APNList")]
    public class XML_APNList
    {
        [XmlElement("FileVersion")]
        public int fileversion;
        [XmlElement("APNVersion")]
        public int version;
        [XmlElement("Description")]
        public string description;
        [XmlElement("APN")]
        public XML_APN[] list;
        
        public XML_APNList()
        {
            // Stays 1 unless the file supplies an APNVersion element.
            version = 1;
        }
    }

    public class XML_APN
    {
        [XmlElement("PLMN")]
        public string PLMN;
        [XmlElement("Provider")]
        public string Provider;
        [XmlElement("Username")]
        public string Username;
        [XmlElement("Password")]
        public string Password;
        [XmlElement("Authenticationtype")]
        public string Authenticationtype = string.Empty;


    }

    class SETTINGS_APN : SETTINGS
    {
        string _PLMN;
        string _APN;
        string _USER;
        string _PASS;
        string _AUTHENTICATIONTYPE;

        public string PLMN
        {
            get { return _PLMN; }
        }

        public string APN
        {
            get { return _APN; }
        }

        public string USER
        {
            get { return _USER; }
        }

        public string PASS
        {
            get { return _PASS; }
        }

        public string AUTHENTICATIONTYPE
        {
            get { return _AUTHENTICATIONTYPE; }
        }

        public SETTINGS_APN(byte[] raw_data)
        {
            int start = 0;
            // IndexOf returns -1 when no separator is found, and ende > 0 then yields an empty
            // field. A separator at index 0, meaning an empty first field, also gives an empty
            // string.
            int ende = Array.IndexOf(raw_data, (byte)31, start);
            if (ende > 0)
            { _PLMN = ByteArrayToString(SubArray(raw_data, start, ende - start)); }
            else { _PLMN = string.Empty; }

            // If the previous search returned -1, start becomes 0 and the search begins again at
            // the start of the array.
            start = ende + 1;
            ende = Array.IndexOf(raw_data, (byte)31, start);
            if (ende > 0)
            { _APN = ByteArrayToString(SubArray(raw_data, start, ende - start)); }
            else { _APN = string.Empty; }


            start = ende + 1;
            ende = Array.IndexOf(raw_data, (byte)31, start);
            if (ende > 0)
            { _USER = ByteArrayToString(SubArray(raw_data, start, ende - start)); }
            else { _USER = string.Empty; }

            start = ende + 1;

            // The presence of a fourth unit separator tells the two formats apart:
            // "A",31,"B",31,"C",31,"D",30 gives password D and an empty authentication type, while
            // "A",31,"B",31,"C",31,"D",31,"E",30 gives authentication type E.
            int ende_with_US = Array.IndexOf(raw_data, (byte)31, start);
            bool optional = (ende_with_US > 0);   // wenn der record 5 Einträge hat
            if (ende_with_US > 0)
            { ende = ende_with_US; }
            else
            { ende = Array.IndexOf(raw_data, (byte)30, start); } // der Eintrag der Authenticationtype wird nur im HUAWEI Router benutzt und ist somit optional

            // Without a terminator (-1) the password is empty.
            if (ende > 0)
            {
                _PASS = ByteArrayToString(SubArray(raw_data, start, ende - start));
            }
            else {
                _PASS = string.Empty;
            }

            start = ende + 1;

            if (optional)
            {
                ende = Array.IndexOf(raw_data, (byte)30, start);
                if (ende > 0)
                {
                    _AUTHENTICATIONTYPE = ByteArrayToString(SubArray(raw_data, start, ende - start));
                }
                else
                {
                    _AUTHENTICATIONTYPE = string.Empty;
                }
                start = ende + 1;
                return;
            }
            // A four-field record has no authentication type, so it is set to empty.
            _AUTHENTICATIONTYPE = string.Empty;
 
        }

        /// <summary>
        /// All five values must be non-null for GetByteArray and ByteArrayLength, which read each
        /// one's Length.
        /// </summary>
        public SETTINGS_APN( string PLMN, string APN, string USER, string PASS, string AUTHENTICATIONTYPE)
        {
            _PLMN = PLMN;
            _APN = APN;
            _USER = USER;
            _PASS = PASS;
            _AUTHENTICATIONTYPE = AUTHENTICATIONTYPE;
        }

        public byte[] GetByteArray()
        {
            // For "A","B","C","D","" the size is 4 characters + 5 separators = 9 bytes:
            // A,31,B,31,C,31,D,31,30.
            byte[] result = new byte[ByteArrayLength];

            byte[] field = StringToByteArray(PLMN);
            Array.Copy(field, 0, result, 0, field.Length);
            int pos = field.Length;
            result[pos++] = 31;

            field = StringToByteArray(APN);
            Array.Copy(field, 0, result, pos, field.Length);
            pos += field.Length;
            result[pos++] = 31;

            field = StringToByteArray(USER);
            Array.Copy(field, 0, result, pos, field.Length);
            pos += field.Length;
            result[pos++] = 31;

            field = StringToByteArray(PASS);
            Array.Copy(field, 0, result, pos, field.Length);
            pos += field.Length;
            result[pos++] = 31;

            field = StringToByteArray(AUTHENTICATIONTYPE);
            Array.Copy(field, 0, result, pos, field.Length);
            pos += field.Length;
            // The output always contains four unit separators, so the byte constructor reads it
            // back as a five-field record, even when the authentication type is empty.
            result[pos++] = 30;

            return result;
        }

        public int ByteArrayLength
        {
            get
            {
                return PLMN.Length + APN.Length + USER.Length + PASS.Length + AUTHENTICATIONTYPE.Length + 5;
            }
        }

        /// <summary>
        /// Value equality over all five fields with ordinal string comparison; two nulls are equal,
        /// one null is not.
        /// </summary>
        public static bool operator ==(SETTINGS_APN a, SETTINGS_APN b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;
            return ((a.PLMN == b.PLMN) && (a.APN == b.APN) && (a.USER == b.USER) && (a.PASS == b.PASS) && (a.AUTHENTICATIONTYPE == b.AUTHENTICATIONTYPE));
        }

        public static bool operator !=(SETTINGS_APN a, SETTINGS_APN b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            // The as cast turns any object that is not a SETTINGS_APN into null, which then
            // compares unequal.
            return this == (obj as SETTINGS_APN);
        }

        public override int GetHashCode()
        {
            // Equal objects have equal concatenations and therefore equal hashes, which keeps this
            // consistent with ==.
            return String.Concat(PLMN, APN, USER, PASS, AUTHENTICATIONTYPE).GetHashCode();
        }

        public static List<SETTINGS_APN> DeSerialize(string Filename)
        {
            List<SETTINGS_APN> result = new List<SETTINGS_APN>();

            if (!File.Exists(Filename))
            {
                // A missing file yields an empty list rather than an error.
                return result;
            }

            try
            {
                XML_APNList apnlist = new XML_APNList();
                XmlSerializer xml_s = new XmlSerializer(apnlist.GetType());
                using (TextReader tr = new StreamReader(Filename))
                {
                    apnlist = (XML_APNList)xml_s.Deserialize(tr);
                }
                // Only files with FileVersion 4 or higher are read; lower versions give an empty
                // list.
                if (apnlist.fileversion >= 4)
                {
                    foreach (XML_APN apn in apnlist.list)
                    {
                        // The Provider element is used as the APN value.
                        result.Add(new SETTINGS_APN(apn.PLMN, apn.Provider, apn.Username, apn.Password, apn.Authenticationtype));
                    }
                }
            }
            catch
            {
                // Any read or parse error discards partial results and returns an empty list.
                result = new List<SETTINGS_APN>();
            }

            return result;
        }
    }
}
