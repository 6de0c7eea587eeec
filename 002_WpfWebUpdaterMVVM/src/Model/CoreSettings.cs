using System;
using System.Collections.Generic;
using WpfWebUpdaterMVVM.Utility;

namespace WpfWebUpdaterMVVM.Model
{
	/// <summary>
	///     Represents the settings for the core API of the Updater
	/// </summary>
	public class CoreSettings : ModelBase
	{
		/// <summary> The server </summary>
		public string Server { get; set; }

		/// <summary> The username for the server </summary>
		public string Username { get; set; }

		/// <summary> The password for the server </summary>
		public string Password { get; set; }

		/// <summary> Only show this window if updates are available </summary>
		public bool IsShowOnlyIfUpdateAvailable { get; set; }

		/// <summary> Create new Readonly order section </summary>
		public bool IsReadOnly { get; set; }

		/// <summary> The Cutoff date </summary>
		public DateTime CutoffDate { get; set; }

		/// <summary>
		///     Gets or sets the name of the process.
		/// </summary>
		/// <value>The name of the process.</value>
		public string ProcessName { get; set; }

		/// <summary>
		///     Gets or sets whether the ui is embedded.
		/// </summary>
		public bool IsEmbeddedUi { get; set; }

		/// <summary>
		///     Gets or sets whether the ui is always on top of other windows.
		/// </summary>
		public bool IsTopMost { get; set; }

		/// <summary>
		/// The bit string to use for filtering 32 and 64 bit updates
		/// </summary>
		public string BuildBitString { get; set; }

		/// <summary>
		/// A culture string language code identifying the preferred localization
		/// </summary>
		public string CultureLanguage { get; set; }

		/// <summary>
		/// The remote update folders
		/// </summary>
		public List<UpdateObject> RemoteUpdateFolders { get; set; }

		/// <summary>
		/// The skin to apply
		/// </summary>
		public string Skin { get; set; }

		/// <summary>
		/// To application insights properties.
		/// </summary>
		/// <returns></returns>
		public Dictionary<string, string> ToApplicationInsightsProperties()
		{

			// Null values are allowed here; Skin is sent under the key "Theme".
			var ret = new Dictionary<string, string>
				{
					{"ProcessName", ProcessName},
					{"CutoffDate", CutoffDate.ToShortDateString()},
					{"BuildBitString", BuildBitString},
					{"CultureLanguage", CultureLanguage},
					{"Theme", Skin},
				};
			// The first folder keeps the plain keys; each later one gets its position as a suffix
			// ("Name2", "CurrentVersion2"), so several folders do not clash.
			var position = 0;
			// RemoteUpdateFolders must not be null, and each folder needs a CurrentVersion.
			foreach (var remoteFolder in RemoteUpdateFolders)
			{
				// position is read before it is incremented: the first folder tests 0 and gets "",
				// the second tests 1 and gets "2", the third gets "3".
				var suffix = position++ == 0 ? string.Empty : position.ToString();
				ret.Add("Name" + suffix,remoteFolder.Name);
				ret.Add("CurrentVersion" + suffix,remoteFolder.CurrentVersion.ToString());
			}
			return ret;
		}

	}
}
