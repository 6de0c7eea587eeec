using System;
using System.Xml.Serialization;
using WpfWebUpdaterMVVM.Utility;

namespace WpfWebUpdaterMVVM.Model
{
	/// <summary>
	/// Provides information about a remote update folder
	/// </summary>
	public class RemoteUpdateFolder : ModelBase
	{
		/// <summary> The author of the Update </summary>
		public string Author { get; set; }

		/// <summary> The Update version </summary>
		public string Version { get; set; }

		/// <summary> Last modified date of the Update </summary>
		public DateTime Date { get; set; }

		/// <summary> The remote info json filename </summary>
		public string RemoteDownloadInfoFilename { get; set; }

		/// <summary> The update object to which it belongs </summary>
		public UpdateObject UpdateObject { get; set; }

		private string RemotePath
		{
			// UpdateObject must be set; Name may already carry the bit-string suffix.
			get { return UpdateObject.Name; }
		}

		public string DownloadFullPath
		{
			// An empty name gives the bare filename; otherwise, e.g., "app" and "info.json" give
			// "app/info.json". A null name throws.
			get { return RemotePath.Length == 0 ? RemoteDownloadInfoFilename : string.Format("{0}/{1}", RemotePath, RemoteDownloadInfoFilename); }
		}

		public string LocalFullFilename
		{
			get
			{
				// PathCombine turns any "/" into "\" on both parts.
				return MPath.PathCombine(UpdateObject.LocalDestinationPath, RemoteDownloadInfoFilename);
			}
		}
	}
}
