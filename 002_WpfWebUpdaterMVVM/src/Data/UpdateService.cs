/*
 * Checks a downloaded Updates.xml to decide whether a newer build exists, then fetches the
 * matching download info and starts the file download. Each public path that downloads first makes
 * sure the local destination folder exists and resets attributes under its parent folder. It then
 * uses UpdateHttpService for blocking downloads, size probes and the final task-based download. A
 * current build at or above BaseLineVersion is offered the highest newer version listed, while an
 * older build is sent to the file named by BaseLineInfoFilename. GetDownloadInfo and
 * DownloadUpdate pass server-supplied names through GetLocalFullFilename before writing.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Xml.Linq;
using WpfWebUpdaterMVVM.Model;
using WpfWebUpdaterMVVM.Utility;
using System.IO;
using System.Threading.Tasks;

namespace WpfWebUpdaterMVVM.Data
{
	/// <summary>
	/// Class to check for and download updates based on the current version
	/// </summary>
	internal static class UpdateService
	{
		/// <summary>
		/// Determines whether updates are available.
		/// </summary>
		/// <param name="i_UpdateObject">The i_ distribution.</param>
		/// <returns>
		/// 	<c>true</c> if updates are available; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsUpdatesAvailable(UpdateObject i_UpdateObject)
		{
			// create the local destination path automatically
			MPath.CreateDirRecursive(i_UpdateObject.LocalDestinationPath, "\\");
			// Attributes are reset to Normal from the parent of the destination folder downward,
			// so files left read-only by an earlier run can be overwritten by the download below.
			MPath.SetAttributesRecursive(Path.GetDirectoryName(i_UpdateObject.LocalDestinationPath), "*.*", FileAttributes.Normal);
			// This is a blocking download, and DownloadFile has no catch, so a network failure
			// leaves this method as an exception.
			UpdateHttpService.DownloadFile(i_UpdateObject.Settings, i_UpdateObject.RemoteFullFilename, i_UpdateObject.LocalFullFilename);
			var updatesXmlLocalFilename = i_UpdateObject.LocalFullFilename;
			var xDocument = XDocument.Load(updatesXmlLocalFilename);
			// Both an Updates element and its BaseLineVersion attribute are required; without them
			// the method reports no updates.
			if (xDocument.Descendants("Updates").Any() && xDocument.Element("Updates").Attributes("BaseLineVersion").Any())
			{
				var baselineAttribute = xDocument.Element("Updates").Attribute("BaseLineVersion");
				if (baselineAttribute != null)
				{
					var baselineVersion = Convert.ToInt32(baselineAttribute.Value);
					if (i_UpdateObject.CurrentVersion.Build >= baselineVersion)
					{
						var updates = xDocument.Descendants("Update").Where(update => update.Element("Version").Value.ToVersion() > i_UpdateObject.CurrentVersion);
						if (updates.Count() > 0)
						{
							return true;
						}
					}
					else
					{
						// A build older than the baseline has an update only if the server names a
						// baseline info file; the attribute's value is not checked here.
						var baselineInfoAttribute = xDocument.Element("Updates").Attribute("BaseLineInfoFilename");
						if (baselineInfoAttribute != null)
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Downloads the provided update
		/// </summary>
		/// <param name="i_UpdateObject">The i_ distribution.</param>
		/// <param name="i_SpecificDownloadInfo">The i_ specific download info.</param>
		/// <returns>The result task</returns>
		public static Task<object> DownloadUpdate(UpdateObject i_UpdateObject, DownloadInfo i_SpecificDownloadInfo = null)
		{
			// Without specific info nothing is downloaded and the caller gets null instead of a
			// task, so callers must check before awaiting.
			if (i_SpecificDownloadInfo != null)
			{

				MPath.CreateDirRecursive(i_UpdateObject.LocalDestinationPath, "\\");
				MPath.SetAttributesRecursive(Path.GetDirectoryName(i_UpdateObject.LocalDestinationPath), "*.*", FileAttributes.Normal);

				var localFullFilename = GetLocalFullFilename(i_UpdateObject.LocalDestinationPath, i_SpecificDownloadInfo.LocalFilename);
				var remoteFullFilename = i_UpdateObject.Name + "/" + i_SpecificDownloadInfo.RemoteFilename;
				// GetFileSize swallows errors and returns -1, so RemoteSize is -1 when the probe
				// fails. It is stored before the download starts because this object travels as
				// the task's user state.
				var remoteFilesize = UpdateHttpService.GetFileSize(i_UpdateObject.Settings, remoteFullFilename);
				i_SpecificDownloadInfo.RemoteSize = remoteFilesize;
				// The task's result is this same DownloadInfo instance, handed back through
				// UserState on success.
				return UpdateHttpService.DownloadFileAsync(i_UpdateObject.Settings, remoteFullFilename, localFullFilename, i_SpecificDownloadInfo);
			}
			return null;
		}

		/// <summary>
		/// Downloads the latest update.
		/// </summary>
		/// <param name="i_UpdateObject">The i_ distribution.</param>
		/// <returns></returns>
		public static Task<object> DownloadLatestUpdate(UpdateObject i_UpdateObject)
		{
			// find the maximum version available
			var distInfoLatest = GetDownloadInfo(i_UpdateObject);
			// A null here means GetDownloadInfo found neither a newer version nor a baseline info
			// file, so null is returned instead of a task.
			if (distInfoLatest != null)
			{
				// create the local destination path automatically
				MPath.CreateDirRecursive(i_UpdateObject.LocalDestinationPath, "\\");
				MPath.SetAttributesRecursive(Path.GetDirectoryName(i_UpdateObject.LocalDestinationPath), "*.*", FileAttributes.Normal);

				var localFullFilename = GetLocalFullFilename(i_UpdateObject.LocalDestinationPath, distInfoLatest.LocalFilename);
				var remoteFullFilename = i_UpdateObject.Name + "/" + distInfoLatest.RemoteFilename;
				var remoteFilesize = UpdateHttpService.GetFileSize(i_UpdateObject.Settings, remoteFullFilename);
				// This overwrites the size GetDownloadInfo already probed with a second probe of
				// the same remote file.
				distInfoLatest.RemoteSize = remoteFilesize;
				
			return	UpdateHttpService.DownloadFileAsync(i_UpdateObject.Settings, remoteFullFilename, localFullFilename, distInfoLatest);
			}
			return null;
		}

		/// <summary>
		/// Installs the update.
		/// </summary>
		/// <param name="i_SpecificDownloadInfo">The i_ specific download info.</param>
		public static Task<object> InstallUpdate(DownloadInfo i_SpecificDownloadInfo)
		{
			return null;
		}

		/// <summary>
		/// Gets the download info.
		/// </summary>
		/// <param name="i_UpdateObject">The i_ distribution.</param>
		/// <returns></returns>
		public static DownloadInfo GetDownloadInfo(UpdateObject i_UpdateObject)
		{

			// create the local destination path automatically
			MPath.CreateDirRecursive(i_UpdateObject.LocalDestinationPath, "\\");
			MPath.SetAttributesRecursive(Path.GetDirectoryName(i_UpdateObject.LocalDestinationPath), "*.*", FileAttributes.Normal);
			UpdateHttpService.DownloadFile(i_UpdateObject.Settings, i_UpdateObject.RemoteFullFilename, i_UpdateObject.LocalFullFilename);
			var updatesXmlLocalFilename = i_UpdateObject.LocalFullFilename;
			var xDocument = XDocument.Load(updatesXmlLocalFilename);
			if (xDocument.Descendants("Updates").Any() && xDocument.Element("Updates").Attributes("BaseLineVersion").Any())
			{
				var baselineAttribute = xDocument.Element("Updates").Attribute("BaseLineVersion");
				if (baselineAttribute != null)
				{
					var baselineVersion = Convert.ToInt32(baselineAttribute.Value);
					// This is the same baseline split as in IsUpdatesAvailable, but here it leads
					// to fetching the info file instead of returning a flag.
					if (i_UpdateObject.CurrentVersion.Build >= baselineVersion)
					{
						var updates = xDocument.Descendants("Update").Where(update => update.Element("Version").Value.ToVersion() > i_UpdateObject.CurrentVersion);
						if (updates.Any())
						{
							var distInfoFilenameRelative = updates.OrderByDescending(s => s.Element("Version").Value.ToVersion()).First().Element("RemoteDownloadInfoFilename").Value;
							var localDistInfoFullFilename = GetLocalFullFilename(i_UpdateObject.LocalDestinationPath, distInfoFilenameRelative);
							var remoteDistInfoFullFilename = i_UpdateObject.Name + "/" + distInfoFilenameRelative;
							UpdateHttpService.DownloadFile(i_UpdateObject.Settings, remoteDistInfoFullFilename, localDistInfoFullFilename);
							// The info file is read back from disk and deserialized; its
							// RemoteFilename, relative to Name, locates the actual update package.
							var requiredUpdate = File.ReadAllText(localDistInfoFullFilename).ToObject<DownloadInfo>();
							var remoteFullFilename = i_UpdateObject.Name + "/" + requiredUpdate.RemoteFilename;
							requiredUpdate.RemoteSize = UpdateHttpService.GetFileSize(i_UpdateObject.Settings, remoteFullFilename);
							return requiredUpdate;
						}
					}
					else
					{
						var baselineInfoAttribute = xDocument.Element("Updates").Attribute("BaseLineInfoFilename");
						if (baselineInfoAttribute != null)
						{
							// The baseline info file name comes from the server, so it is confined
							// to the destination folder just like the versioned case.
							var localDistInfoFullFilename = GetLocalFullFilename(i_UpdateObject.LocalDestinationPath, baselineInfoAttribute.Value);
							var remoteDistInfoFullFilename = i_UpdateObject.Name + "/" + baselineInfoAttribute.Value;
							UpdateHttpService.DownloadFile(i_UpdateObject.Settings, remoteDistInfoFullFilename, localDistInfoFullFilename);
							var requiredUpdate = File.ReadAllText(localDistInfoFullFilename).ToObject<DownloadInfo>();
							var remoteFullFilename = i_UpdateObject.Name + "/" + requiredUpdate.RemoteFilename;
							requiredUpdate.RemoteSize = UpdateHttpService.GetFileSize(i_UpdateObject.Settings, remoteFullFilename);
							return requiredUpdate;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Joins a file name to the local destination folder and makes sure the result stays inside that folder.
		/// </summary>
		/// <param name="i_Directory">The local destination folder.</param>
		/// <param name="i_Filename">The file name relative to the folder.</param>
		/// <returns>The local full filename</returns>
		private static string GetLocalFullFilename(string i_Directory, string i_Filename)
		{
			// Example: directory C:\U with ..\x.zip resolves to C:\x.zip, which fails the prefix
			// test and is rejected. An empty name resolves to C:\U\ itself and fails the length
			// test. The unnormalized join is what is returned.
			var localFullFilename = i_Directory + "\\" + i_Filename;
			var basePath = Path.GetFullPath(i_Directory + "\\");
			var fullPath = Path.GetFullPath(localFullFilename);
			// The trailing separator on basePath stops a sibling such as C:\U2 from passing as
			// inside C:\U. Case is ignored as in Windows paths.
			if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase) || fullPath.Length == basePath.Length)
			{
				throw new InvalidDataException("The file name '" + i_Filename + "' does not lie inside the destination folder.");
			}
			return localFullFilename;
		}

	}
}
