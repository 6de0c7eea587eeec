using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;

namespace OblaDor.Base
{
    /// <summary>
    /// Base of the view models that the views and ViewModelFactory build.
    /// </summary>
    public abstract class MvvmViewModelBase : SimpleModelBase
    {
        /// <summary>
        /// True while the WPF designer hosts the code; the factory then builds no runtime view
        /// models. Where PresentationFramework cannot be loaded (Mono), the Windows Forms
        /// designer's LicenseManager flag is read instead.
        /// </summary>
        public static bool IsInDesignModeStatic
        {
            get
            {
                try
                {
                    return IsInWpfDesigner();
                }
                catch (FileNotFoundException)
                {
                    return LicenseManager.UsageMode == LicenseUsageMode.Designtime;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsInWpfDesigner()
        {
            return (bool)DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue;
        }
    }
}
