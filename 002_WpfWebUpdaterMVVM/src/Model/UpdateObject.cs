using System;
using System.Security.Principal;

namespace WpfWebUpdaterMVVM.Model
{
	/// <summary>
	/// A class which represents an local / remote update mechanism
	/// </summary>
	[Serializable]
	public class UpdateObject : ModelBase 
	{
		public UpdateObject()
		{
			// Name reads Settings.BuildBitString, so Settings must never be null.
			Settings = new CoreSettings();

		}
		private string mName;

		/// <summary>
		/// The name of the update object
		/// </summary>
		/// <value>The name.</value>
		public string Name
		{
			get
			{
				if (string.IsNullOrEmpty(Settings.BuildBitString))
				{
					return mName;
				}
				// Example: name "app" with BuildBitString "x64" gives "app//x64", which then
				// appears in both remote and local paths.
				return string.Format("{0}//{1}", mName, Settings.BuildBitString);
			}
			set { mName = value; }
		}

		/// <summary>
		/// Gets or sets the version.
		/// </summary>
		/// <value>The version.</value>
		public Version CurrentVersion { get; set; }

		/// <summary> The settings </summary>
		public CoreSettings Settings { get; set; }

		/// <summary> Private holder for the LocalDestinationPath property </summary>
		private string _localDestinationPath = AppDataPath;

		public static bool IsAnAdministrator
		{
			get
			{
				var identity = WindowsIdentity.GetCurrent();
				if (identity == null)
				{
					return false;
				}
				var principal = new WindowsPrincipal(identity);
				return principal.IsInRole(WindowsBuiltInRole.Administrator);
			}
		}

		private static string AppDataPath
		{
			get
			{
				// Administrators use the all-users application data folder; other users use the
				// per-user local folder.
				var wpfAppSpool = string.Format(@"{0}\Fabrikam", IsAnAdministrator ? Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) : Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
				return Utility.MPath.PathCombine(wpfAppSpool, "Updates");
			}
		}

		public string RemoteFullFilename
		{
			get
			{
				// Example: "app/Updates.xml", or "app//x64/Updates.xml" when a bit string is set.
				return string.Format("{0}/{1}", Name, "Updates.xml");
			}
		}

		public string LocalDestinationPath
		{
			get
			{
				// AppDataPath is recomputed on every read; only the default value gets the Name
				// subfolder, e.g. ...\Updates\app, and any other assigned path is used as is.
				if (AppDataPath != _localDestinationPath)
				{
					// if the user has changed the path in the code directly use that instead of making suffix folder localDestinationPath + \\ + Object.Name
					return _localDestinationPath;
				}
				return string.Format(@"{0}\{1}", _localDestinationPath, Name);
			}
			set
			{
				_localDestinationPath = value;
			}
		}

		public string LocalFullFilename { get { return string.Format(@"{0}\{1}", LocalDestinationPath, @"Updates.xml"); } }
	}

}
