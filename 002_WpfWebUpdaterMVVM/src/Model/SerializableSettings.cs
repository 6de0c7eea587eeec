using System;
using System.Collections.Generic;
using System.Windows;
using WpfWebUpdaterMVVM.Utility;

namespace WpfWebUpdaterMVVM.Model
{
	/// <summary>
	///  Represents the base class for storing updater settings
	/// </summary>
	public class SerializableSettings
	{
		/// <summary>
		/// The server
		/// </summary>
		public string Server { get; set; }

		/// <summary>
		/// The username for the server
		/// </summary>
		public string Username { get; set; }

		/// <summary>
		/// The password for the server
		/// </summary>
		public string Password { get; set; }

		/// <summary>
		/// Only show this window if updates are available
		/// </summary>
		public bool IsShowOnlyIfUpdateAvailable { get; set; }

		/// <summary>
		/// Create new Readonly order section
		/// </summary>
		public bool IsReadOnly { get; set; }

		/// <summary>
		/// The Cutoff date
		/// </summary>
		public DateTime CutoffDate { get; set; }

		/// <summary>
		/// Gets or sets the name of the process.
		/// </summary>
		/// <value>The name of the process.</value>
		public string ProcessName { get; set; }

		/// <summary>
		/// Gets or sets whether the ui is embedded.
		/// </summary>
		public bool IsEmbeddedUi { get; set; }

		/// <summary>
		/// Gets or sets whether the ui is always on top of other windows.
		/// </summary>
		public bool IsTopMost { get; set; }

		/// <summary>
		/// Gets or sets the webupdater's host filename
		/// </summary>
		public string WebUpdaterHostFilename { get; set; }

		/// <summary>
		/// Gets or sets the name of the update folder.
		/// </summary>
		public string UpdateFolderName { get; set; }

		/// <summary>
		/// Gets or sets the name of the update folder current version.
		/// </summary>
		public string UpdateFolderCurrentVersion { get; set; }

		/// <summary>
		///   The bit string to use for filtering 32 and 64 bit updates
		/// </summary>
		public string BuildBitString { get; set; }

		/// <summary>
		/// Gets or sets the display language culture identifier
		/// </summary>
		public string CultureLanguage { get; set; }

		/// <summary>
		/// The skin to apply
		/// </summary>
		public string Skin { get; set; }

		/// <summary>
		/// Converts the SerializableSettings into a CoreSettings class.
		/// </summary>
		/// <returns></returns>
		public CoreSettings ToCoreSettings()
		{
			// Flattened storage form expanded into a CoreSettings with exactly one update folder.
			var ret = new CoreSettings
				{
					Server = Server,
					Username = Username,
					Password = Password,
					IsShowOnlyIfUpdateAvailable = IsShowOnlyIfUpdateAvailable,
					IsReadOnly = IsReadOnly,
					CutoffDate = CutoffDate,
					ProcessName = ProcessName,
					IsEmbeddedUi = IsEmbeddedUi,
					IsTopMost = IsTopMost,
					BuildBitString = BuildBitString,
					CultureLanguage = CultureLanguage,
					Skin = Skin,
					RemoteUpdateFolders = new List<UpdateObject>
						{
							new UpdateObject
								{
									// The folder keeps the fresh CoreSettings made by its own
									// constructor, not the one built here, so its Name gets no
									// bit-string suffix until Settings is replaced.
									Name = UpdateFolderName, 
									CurrentVersion = String.IsNullOrEmpty(UpdateFolderCurrentVersion) ? new Version() : new Version(UpdateFolderCurrentVersion),
								}
						}
				};
			return ret;
		}

	}

}
