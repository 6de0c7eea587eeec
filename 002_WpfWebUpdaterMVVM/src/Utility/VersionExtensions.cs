using System;
using System.Xml.Serialization;

namespace WpfWebUpdaterMVVM.Utility
{
    public static class VersionExtensions
	{
		/// <summary>
		/// Converts a string of format "1.2.3.4" into a version
		/// </summary>
		/// <param name="i_Left">The i_ left.</param>
		/// <returns></returns>
		public static Version ToVersion(this string i_Left)
		{
			return new Version(i_Left);
		}

	}

}
