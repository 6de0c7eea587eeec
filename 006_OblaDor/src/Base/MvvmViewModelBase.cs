using System.ComponentModel;

namespace OblaDor.Base
{
    /// <summary>
    /// Base of the view models that the views and ViewModelFactory build.
    /// </summary>
    public abstract class MvvmViewModelBase : SimpleModelBase
    {
        /// <summary>
        /// True while a designer hosts the code; the factory then builds no runtime view models.
        /// </summary>
        public static bool IsInDesignModeStatic
        {
            get { return LicenseManager.UsageMode == LicenseUsageMode.Designtime; }
        }
    }
}
