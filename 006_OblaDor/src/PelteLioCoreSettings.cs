/*
 * Default settings: IsLazyViewModelLoading starts false. DefaultViewModelPath is the folder of the
 * resource assembly when WPF reports one with a non-empty location, and otherwise stays null,
 * which makes PelteLioCore scan only the MvvmViewModelBase assembly.
 */
namespace OblaDor
{
    using System.IO;
    using System.Windows;

    public class PelteLioCoreSettings : IPelteLioCoreSettings
    {
        public bool IsLazyViewModelLoading { get; set; }

        public string DefaultViewModelPath { get; set; }

        public PelteLioCoreSettings()
        {
            if (DefaultViewModelPath != null)
            {
                return;
            }

            if (Application.ResourceAssembly != null &&
                !string.IsNullOrEmpty(Application.ResourceAssembly.Location))
            {
                DefaultViewModelPath = Path.GetDirectoryName(Application.ResourceAssembly.Location);
            }
        }
    }
}
