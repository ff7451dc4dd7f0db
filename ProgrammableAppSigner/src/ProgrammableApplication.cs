using System.Collections.Generic;
using System.Xml.Serialization;

namespace ProgrammableAppSigner
{
    /// <summary>
    /// The XML element names and namespace form the format of appfiles.xml; renaming fields or the
    /// root changes the signed document.
    /// </summary>
    [XmlRoot("ProgrammableApplication", Namespace = "http://www.ise.de", IsNullable = false)]
    public class ProgrammableApplication
    {
        public string Mac;
        /// <summary>
        /// Serialised as repeated File elements directly under the root rather than inside a
        /// wrapper element.
        /// </summary>
        [XmlElement("File", IsNullable = false)] public List<AppFile> AppFiles = new List<AppFile>();
    }

    public class AppFile
    {
        public string Sha256;
        public string Name;
    }

    /// <summary>
    /// Used only as an error marker during the directory scan; any instance in the list aborts
    /// signing before serialisation.
    /// </summary>
    public class InvalidAppfile : AppFile
    {
        /// <summary>
        /// empty directories are not allowed
        /// </summary>
        public bool isEmptyDirectory;

        /// <summary>
        /// POSIX-specified Portable Filename Character Set (PFCS) == ASCII space - tilde = (  !"#$%&'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZ[\]^_`abcdefghijklmnopqrstuvwxyz{|}~)
        /// </summary>
        public bool isNonAsciiFileName;
    }
}
