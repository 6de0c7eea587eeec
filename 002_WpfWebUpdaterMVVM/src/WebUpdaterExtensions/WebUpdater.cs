/*
 * Static entry points that pass update checks and downloads to UpdateService. The check methods
 * first set each remote folder's Settings to the given CoreSettings, so every folder carries the
 * core settings when handed on.
 */
using System.Threading.Tasks;
using WpfWebUpdaterMVVM.Data;
using WpfWebUpdaterMVVM.Model;

namespace WebUpdaterExtensions
{
    public static class WebUpdater
    {
        public static bool IsUpdateAvailable(CoreSettings i_CoreSettings)
        {
            // Stops at the first folder reporting updates. An empty folder list gives false.
            foreach (var updateObject in i_CoreSettings.RemoteUpdateFolders)
            {
                updateObject.Settings = i_CoreSettings;
                if (UpdateService.IsUpdatesAvailable(updateObject))
                    return true;
            }

            return false;
        }

        public static DownloadInfo GetDownloadInfo(CoreSettings i_CoreSettings)
        {
            // Returns during the first pass, so only the first folder is queried. An empty list
            // gives null.
            foreach (var updateObject in i_CoreSettings.RemoteUpdateFolders)
            {
                updateObject.Settings = i_CoreSettings;
                return UpdateService.GetDownloadInfo(updateObject);
            }

            return null;
        }

        /// <summary>
        /// Settings is not assigned here, so the UpdateObject reaches UpdateService as the caller
        /// passed it.
        /// </summary>
        public static Task<object> DownloadUpdate(UpdateObject i_UpdateObject, DownloadInfo i_SpecificDownloadInfo = null)
        {
            return UpdateService.DownloadUpdate(i_UpdateObject, i_SpecificDownloadInfo);
        }

        public static Task<object> DownloadLatestUpdate( UpdateObject i_UpdateObject )
        {
            return UpdateService.DownloadLatestUpdate(i_UpdateObject);
        }
    }
}
