using System;
using System.Xml.Serialization;

namespace WpfWebUpdaterMVVM.Model
{
	/// <summary>
	/// A class which represents an specific update as it appears in the updates.xml 
	/// </summary>
	public class DownloadInfo
	{
		/// <summary>
		/// The display name of the item that is being updated
		/// </summary>
		public string DisplayName { get; set; }

		/// <summary> Remote path of the update </summary>
		[XmlElement("RemoteLocation")]
		public string RemoteFilename { get; set; }

		/// <summary> Local path to download the update to </summary>
		public string LocalFilename { get; set; }

		/// <summary> Date of the update on the server </summary>
		public string RemoteDate { get; set; }

		/// <summary>
		/// Gets the date time.
		/// </summary>
		/// <value>The date time.</value>
		[XmlIgnore]
		public DateTime DateTime
		{
			// An empty or missing RemoteDate gives DateTime.MinValue; other text is parsed with
			// the current culture and throws FormatException if it cannot be read.
			get
			{
				if (String.IsNullOrEmpty(RemoteDate))
				{
					return new DateTime();
				}
				return DateTime.Parse(RemoteDate);
			}
		}

		public string RemoteVersion { get; set; }

		/// <summary> Gets the version of the update </summary>
		[XmlIgnore]
		public Version Version
		{
			// An empty RemoteVersion gives 0.0; malformed text makes the Version constructor
			// throw.
			get
			{
				if (String.IsNullOrEmpty(RemoteVersion))
				{
					return new Version();
				}
				return new Version(RemoteVersion);
			}
		}

		/// <summary> The size hosted on the server </summary>
		[XmlIgnore]
		public long RemoteSize { get; set; }

	}
}
