/*
 * Defines the XML model of an adapter configuration, with its COs and three lists of typed
 * parameters, each carrying per-language translations. Every window edits the one instance held in
 * the static Current. Open replaces Current with a file's contents, and Save writes Current back,
 * both through one shared XmlSerializer. Dpts is a fixed table pairing each DPT main/sub number
 * with a KNX size and a display name.
 */
using System.IO;
using System.Xml.Serialization;
using ralneDor.Interfaces;

namespace ralneDor.vellaTorKNXConfig
{
	/// <summary>
	/// The adapter configuration that the editor works on, read and written as XML.
	/// </summary>
	[XmlRoot("adapterconfig", Namespace = "", IsNullable = false)]
	public class adapterconfig
	{
		/// <summary>
		/// Built once and reused by both Open and Save, since constructing an XmlSerializer for a
		/// type is costly.
		/// </summary>
		private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(adapterconfig));

		/// <summary>
		/// The configuration that every window of the editor edits.
		/// </summary>
		public static adapterconfig Current { get; set; }

		/// <summary>
		/// The datapoint types a CO can have, at least the sub 0 entry of each main number.
		/// </summary>
		public static KnxDpt[] Dpts { get; } =
		{
			new KnxDpt { Main = 1, Sub = 0, Size = coBitsize.Bit1, Name = "Boolean" },
			new KnxDpt { Main = 1, Sub = 1, Size = coBitsize.Bit1, Name = "Switch" },
			new KnxDpt { Main = 2, Sub = 0, Size = coBitsize.Bit2, Name = "1 bit controlled" },
			new KnxDpt { Main = 3, Sub = 0, Size = coBitsize.Bit4, Name = "3 bit controlled" },
			new KnxDpt { Main = 3, Sub = 7, Size = coBitsize.Bit4, Name = "Dimming control" },
			new KnxDpt { Main = 5, Sub = 0, Size = coBitsize.Byte1, Name = "8 bit unsigned value" },
			new KnxDpt { Main = 5, Sub = 1, Size = coBitsize.Byte1, Name = "Percent (0..100%)" },
			new KnxDpt { Main = 6, Sub = 0, Size = coBitsize.Byte1, Name = "8 bit signed value" },
			new KnxDpt { Main = 7, Sub = 0, Size = coBitsize.Byte2, Name = "2 byte unsigned value" },
			new KnxDpt { Main = 8, Sub = 0, Size = coBitsize.Byte2, Name = "2 byte signed value" },
			new KnxDpt { Main = 9, Sub = 0, Size = coBitsize.Byte2, Name = "2 byte float value" },
			new KnxDpt { Main = 9, Sub = 1, Size = coBitsize.Byte2, Name = "Temperature (°C)" },
			new KnxDpt { Main = 10, Sub = 0, Size = coBitsize.Byte3, Name = "Time of day" },
			new KnxDpt { Main = 11, Sub = 0, Size = coBitsize.Byte3, Name = "Date" },
			new KnxDpt { Main = 12, Sub = 0, Size = coBitsize.Byte4, Name = "4 byte unsigned value" },
			new KnxDpt { Main = 13, Sub = 0, Size = coBitsize.Byte4, Name = "4 byte signed value" },
			new KnxDpt { Main = 14, Sub = 0, Size = coBitsize.Byte4, Name = "4 byte float value" },
			new KnxDpt { Main = 15, Sub = 0, Size = coBitsize.Byte4, Name = "Access data" },
			new KnxDpt { Main = 16, Sub = 0, Size = coBitsize.Byte14, Name = "Character string" },
			new KnxDpt { Main = 17, Sub = 0, Size = coBitsize.Byte1, Name = "Scene number" },
			new KnxDpt { Main = 18, Sub = 0, Size = coBitsize.Byte1, Name = "Scene control" },
			new KnxDpt { Main = 20, Sub = 0, Size = coBitsize.Byte1, Name = "HVAC mode" },
			new KnxDpt { Main = 21, Sub = 0, Size = coBitsize.Byte1, Name = "8 bit set" },
			new KnxDpt { Main = 22, Sub = 0, Size = coBitsize.Byte2, Name = "16 bit set" },
			new KnxDpt { Main = 23, Sub = 0, Size = coBitsize.Bit2, Name = "On/off action" },
			new KnxDpt { Main = 25, Sub = 0, Size = coBitsize.Byte1, Name = "HVAC emergency mode" },
			new KnxDpt { Main = 26, Sub = 0, Size = coBitsize.Byte1, Name = "Scene information" },
			new KnxDpt { Main = 27, Sub = 0, Size = coBitsize.Byte4, Name = "32 bit set" },
			new KnxDpt { Main = 30, Sub = 0, Size = coBitsize.Byte4, Name = "Active error code" },
			new KnxDpt { Main = 217, Sub = 0, Size = coBitsize.Byte2, Name = "Version" },
			new KnxDpt { Main = 232, Sub = 0, Size = coBitsize.Byte3, Name = "RGB colour" },
			new KnxDpt { Main = 234, Sub = 0, Size = coBitsize.Byte2, Name = "Language code" },
			new KnxDpt { Main = 237, Sub = 0, Size = coBitsize.Byte2, Name = "Binary value control" },
			new KnxDpt { Main = 238, Sub = 0, Size = coBitsize.Byte1, Name = "Remote control" },
		};

		/// <summary>
		/// Serialized as a colist element that wraps one co element per entry; with IsNullable
		/// false, null entries are left out rather than written as nil. The empty-array start lets
		/// a new configuration bind and save without a null check. A file with no colist element
		/// keeps this empty array, because the serializer constructs the object before filling it.
		/// </summary>
		[XmlArrayItem("co", IsNullable = false)]
		public co[] colist { get; set; } = new co[0];

		/// <summary>
		/// The list object always exists, but its three arrays start null until a file supplies
		/// them.
		/// </summary>
		public parameterlist parameterlist { get; set; } = new parameterlist();

		/// <summary>
		/// Reads an adapter configuration file and makes it the current configuration.
		/// </summary>
		public static adapterconfig Open(string fileName)
		{
			// File.OpenRead throws when the file is missing or cannot be read.
			using (var stream = File.OpenRead(fileName))
			{
				// Current is assigned only if deserialization succeeds; a malformed file throws
				// and leaves the previous configuration current.
				Current = (adapterconfig)Serializer.Deserialize(stream);
			}
			// Returns the same instance that is now in Current.
			return Current;
		}

		/// <summary>
		/// Writes the current configuration to an adapter configuration file.
		/// </summary>
		public static void Save(string fileName)
		{
			// File.Create overwrites an existing file with the same name.
			using (var stream = File.Create(fileName))
			{
				Serializer.Serialize(stream, Current);
			}
		}
	}

	/// <summary>
	/// Each array is written as a wrapper element holding ipparam, numberparam or textparam items.
	/// The three Visible strings are plain elements.
	/// </summary>
	public class parameterlist
	{
		[XmlArrayItem("ipparam", IsNullable = false)]
		public ipparam[] ipparameters { get; set; }

		[XmlArrayItem("numberparam", IsNullable = false)]
		public numberparam[] numberparameters { get; set; }

		[XmlArrayItem("textparam", IsNullable = false)]
		public textparam[] textparameters { get; set; }

		public string VisibleIpAddressParameters { get; set; }

		public string VisibleNumberParameters { get; set; }

		public string VisibleTextParameters { get; set; }
	}

	/// <summary>
	/// The number, default value and description are all kept as strings, so their format is not
	/// checked here.
	/// </summary>
	public class ipparam : IParameter
	{
		public string number { get; set; }

		/// <summary>
		/// The @ only allows the keyword default as a C# name; the serializer writes the element as
		/// default.
		/// </summary>
		public string @default { get; set; }

		public string description { get; set; }

		/// <summary>
		/// XmlElement on an array writes each translation as a repeated ipparamtrans element
		/// directly inside ipparam, with no wrapper element. This differs from the XmlArrayItem
		/// lists above, which do use a wrapper.
		/// </summary>
		[XmlElement("ipparamtrans")]
		public ipparamtrans[] ipparamtrans { get; set; }
	}

	/// <summary>
	/// Has the same shape as ipparam; its translations are unwrapped numberparamtrans elements.
	/// </summary>
	public class numberparam : IParameter
	{
		public string number { get; set; }

		public string @default { get; set; }

		public string description { get; set; }

		[XmlElement("numberparamtrans")]
		public numberparamtrans[] numberparamtrans { get; set; }
	}

	/// <summary>
	/// Has the same shape as ipparam; its translations are unwrapped textparamtrans elements.
	/// </summary>
	public class textparam : IParameter
	{
		public string number { get; set; }

		public string @default { get; set; }

		public string description { get; set; }

		[XmlElement("textparamtrans")]
		public textparamtrans[] textparamtrans { get; set; }
	}

	/// <summary>
	/// Holds one language's description for an ipparam; lang selects the language.
	/// </summary>
	public class ipparamtrans : IParameterTranslation
	{
		public string lang { get; set; }

		public string description { get; set; }
	}

	public class numberparamtrans : IParameterTranslation
	{
		public string lang { get; set; }

		public string description { get; set; }
	}

	public class textparamtrans : IParameterTranslation
	{
		public string lang { get; set; }

		public string description { get; set; }
	}

	/// <summary>
	/// Holds a CO's name and function in the default language, with translations beside them.
	/// </summary>
	public class co
	{
		public string objectname { get; set; }

		public string objectfunction { get; set; }

		/// <summary>
		/// The CO's datapoint type as "main.sub", "main" or "main.*", as DptConverter reads it.
		/// </summary>
		public string dpt { get; set; }

		/// <summary>
		/// Written as repeated cotranslation elements inside co, with no wrapper.
		/// </summary>
		[XmlElement("cotranslation")]
		public cotranslation[] cotranslation { get; set; }
	}

	/// <summary>
	/// Gives the name and function of a co for the language in lang.
	/// </summary>
	public class cotranslation
	{
		public string lang { get; set; }

		public string objectname { get; set; }

		public string objectfunction { get; set; }
	}

	/// <summary>
	/// The KNX sizes of a communication object.
	/// </summary>
	public enum coBitsize
	{
		/// <summary>
		/// The members run from the smallest size to the largest. Their numeric values follow this
		/// declaration order, starting at 0.
		/// </summary>
		Bit1,
		Bit2,
		Bit4,
		Byte1,
		Byte2,
		Byte3,
		Byte4,
		Byte14
	}
}
