using System.IO;
using System.Security;
using System.Security.AccessControl;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace WpfWebUpdaterMVVM.Utility
{
	/// <summary>
	/// Class containing input and output stream helper functions
	/// </summary>
	public class MPath
	{
		#region W R I T E A B L E
		/// <summary>
		/// Paths the combine.
		/// </summary>
		/// <param name="i_Path1">The i_ path1.</param>
		/// <param name="i_Path2">The i_ path2.</param>
		/// <returns></returns>
		public static string PathCombine(string i_Path1, string i_Path2)
		{
			return PathCombine(i_Path1, i_Path2, false);
		}

		/// <summary>
		/// Paths the combine.
		/// </summary>
		/// <param name="i_Path1">The i_ path1.</param>
		/// <param name="i_Path2">The i_ path2.</param>
		/// <param name="i_Unix">if set to <c>true</c> [i_unix].</param>
		/// <returns></returns>
		public static string PathCombine(string i_Path1, string i_Path2, bool i_Unix)
		{
			// When one part is empty, the other is returned unchanged, without separator
			// conversion or trimming.
			if (string.IsNullOrEmpty(i_Path1))
			{
				return i_Path2;
			}
			if (string.IsNullOrEmpty(i_Path2))
			{
				return i_Path1;
			}

			string l;
			string r;
			string delimiter;
			if (i_Unix)
			{
				l = PathPcToUnix(i_Path1);
				r = PathPcToUnix(i_Path2);
				delimiter = "/";
			}
			else
			{
				l = PathUnixToPc(i_Path1);
				r = PathUnixToPc(i_Path2);
				delimiter = @"\";
			}
			// Separators are trimmed at the join so exactly one delimiter remains. Example:
			// "C:\a\" and "/b/c" give "C:\a\b\c".
			l = l.TrimEnd("/\\".ToCharArray());
			r = r.TrimStart("/\\".ToCharArray());
			return string.Format("{0}{2}{1}", l, r, delimiter);
		}

		/// <summary>
		///Translates a Microsoft PC path to a unix style path
		/// </summary>
		/// <param name="i_Path"></param>
		/// <returns></returns>
		public static string PathPcToUnix(string i_Path)
		{
			return i_Path.Replace(@"\", "/");
		}

		/// <summary>
		///Translates a unix style path to be Microsoft PC compatible
		/// </summary>
		/// <param name="i_Path"></param>
		/// <returns></returns>
		public static string PathUnixToPc(string i_Path)
		{
			return i_Path.Replace("/", @"\");
		}




		/// <summary>Adds the directory security.</summary>
		/// <param name="i_FileName">Name of the i_file.</param>
		/// <param name="i_Account">The i_account.</param>
		/// <param name="i_Rights">The i_rights.</param>
		/// <param name="i_ControlType">Type of the i_control.</param>
		public static void AddDirectorySecurity(string i_FileName, string i_Account, FileSystemRights i_Rights, AccessControlType i_ControlType)
		{
			// Create a new DirectoryInfo object.
			var dInfo = new DirectoryInfo(i_FileName);

			// Get a DirectorySecurity object that represents the current security settings.
			var dSecurity = dInfo.GetAccessControl();

			// Add the FileSystemAccessRule to the security settings.
			dSecurity.AddAccessRule(new FileSystemAccessRule(i_Account, i_Rights, i_ControlType));

			// Set the new access settings.
			dInfo.SetAccessControl(dSecurity);
		}



		/// <summary> Removes the directory security. </summary>
		/// <param name="i_FileName"> Name of the i_file. </param>
		/// <param name="i_Account"> The i_account. </param>
		/// <param name="i_Rights"> The i_rights. </param>
		/// <param name="i_ControlType"> Type of the i_control. </param>
		public static void RemoveDirectorySecurity(string i_FileName, string i_Account, FileSystemRights i_Rights, AccessControlType i_ControlType)
		{
			// Create a new DirectoryInfo object.
			var dInfo = new DirectoryInfo(i_FileName);

			// Get a DirectorySecurity object that represents the current security settings.
			var dSecurity = dInfo.GetAccessControl();

			// Remove the FileSystemAccessRule from the security settings.
			dSecurity.RemoveAccessRule(new FileSystemAccessRule(i_Account, i_Rights, i_ControlType));

			// Set the new access settings.
			dInfo.SetAccessControl(dSecurity);
		}

		/// <summary>
		/// Sets the attributes.
		/// </summary>
		/// <param name="i_DirectoryFullName">The i_ directory full name.</param>
		/// <param name="i_FilePattern"> The i_ file pattern.</param>
		/// <param name="i_Attributes">The i_ attributes.</param>
		/// <returns></returns>
		public static bool SetAttributesRecursive(string i_DirectoryFullName, string i_FilePattern, FileAttributes i_Attributes)
		{
			// success is set true on any failure, and the result is its negation.
			var success = false;
			var dirInfo = new DirectoryInfo(i_DirectoryFullName);
			// A missing folder counts as success, so the method returns true.
			if (dirInfo.Exists)
			{
				try
				{
					var files = dirInfo.GetFiles(i_FilePattern);
					foreach (var file in files)
					{
						File.SetAttributes(file.FullName, i_Attributes);
					}

					var subDirs = dirInfo.GetDirectories();
					foreach (var dir in subDirs)
					{
						// Folders get the same attributes regardless of i_FilePattern, before
						// their own contents are processed.
						File.SetAttributes(dir.FullName, i_Attributes);
						// A failure deeper in the tree is recorded, but the loop carries on with
						// the remaining subfolders.
						if (!SetAttributesRecursive(dir.FullName, i_FilePattern, i_Attributes))
						{
							success = true;
						}
					}
				}
				catch
				{
					// An exception stops work on the rest of this folder's entries.
					success = true;
				}
			}
			return !success;
		}

		#endregion

		#region R E A D O N L Y

		/// <summary>
		/// Creates the directory if it doesn't exist
		/// </summary>
		/// <param name="i_Directory">The i_ directory.</param>
		/// <param name="i_PathSeperator">The i_ path seperator.</param>
		public static void CreateDirRecursive(string i_Directory, string i_PathSeperator)
		{
			var folderExists = Directory.Exists(i_Directory);
			if (!folderExists)
			{
				// CreateDirectory also creates any missing parent folders.
				Directory.CreateDirectory(i_Directory);
			}
		}

		/// <summary>
		/// Takes the filename and extracts whatever appears before the command arguments
		/// </summary>
		/// <param name="i_Filename">The filename and possibly command line arguments</param>
		/// <returns>The filepath without arguments</returns>
		public static string FileStripArguments(string i_Filename)
		{
			const string pathNoSpaces = @"([a-zA-Z]:\\)?" + @"([^ <>|""])+";
			// "Extension" means a dot followed by exactly three word characters.
			const string pathNoSpacesWithExtension = pathNoSpaces + @"\.\w\w\w";
			const string pathWithSpacesNoExtension = @"([a-zA-Z]:\\)?" + @"([^<>|""])+";
			const string pathWithSpacesAndExtension = pathWithSpacesNoExtension + @"\.\w\w\w";

			const string quotedPathNoExtension = @"""" + pathWithSpacesNoExtension + @"""";
			const string quotedPathWithExtension = @"""" + pathWithSpacesAndExtension + @"""";

			const string startOfString = @"^";

			// The quoted form may be preceded by "-", and the quotes stay in the matched text.
			const string leadingPathNoExtension = startOfString + @"((" + pathNoSpaces + @")|-?(" + quotedPathNoExtension + "))";
			const string leadingPathWithExtension = startOfString + @"((" + pathNoSpacesWithExtension + @")|-?(" + quotedPathWithExtension + "))";
			
			// The greedy match runs to the last ".abc" that is followed by whitespace or the end,
			// so unquoted paths with spaces are still found.
			const string leadingPathWithSpacesAndExtension = startOfString + pathWithSpacesAndExtension;


			const string ws = @"\s";
			const string endOfString = @"$";

			// Tried in order, and the first match wins. Example: C:\Tools\app.exe -x gives
			// C:\Tools\app.exe, and "C:\Program Files\app.exe" /s gives the path with its quotes.
			var expressions = new List<string>
				{
					leadingPathWithExtension + ws,
					leadingPathWithExtension + endOfString,
					leadingPathWithSpacesAndExtension + ws,
					leadingPathWithSpacesAndExtension + endOfString,
					leadingPathNoExtension + ws,
					leadingPathNoExtension + endOfString,
				};

			foreach (var item in expressions)
			{
				var m = Regex.Match(i_Filename, item, RegexOptions.IgnoreCase);
				if (m.Success)
				{
					return m.Value.Trim();
				}

			}
			// Input that matches no pattern is returned unchanged; null input throws in
			// Regex.Match.
			return i_Filename;
		}

		/// <summary>
		/// Splits a command line argument into individual tokens
		/// </summary>
		/// <param name="i_Arguments">Command line argument</param>
		/// <returns>An array of token strings</returns>
		public static string[] SplitArguments(string i_Arguments)
		{
			// Collect the chars that make up each argument.
			var currentArg = new List<string>();
			var arg = new StringBuilder();
			var inQuote = false;

			// Only the space character splits arguments; tabs stay inside them.
			for (var i = 0; i < i_Arguments.Length; i++)
			{
				var letter = i_Arguments.Substring(i, 1);

				// If we're on a quote character, add it.
				if (string.Compare(letter, @"""", true) == 0)
				{
					// Quote characters are dropped. Example: a "b c" d gives ["a", "b c", "d"],
					// and x"y z" gives ["xy z"].
					inQuote = !inQuote;
				}
				else if (!inQuote && string.Compare(letter, " ", true) == 0)
				{
					// If it's a space and we're not in quotes, we've got a new argument.
					// Add the current argument to the list.
					// (Make sure current argument has some chars.)

					if (arg.Length != 0)
					{
						// Runs of spaces, and an empty pair of quotes, produce no empty tokens.
						currentArg.Add(arg.ToString());
						arg.Remove(0, arg.Length);
					}
				}
				else
				{
					// Any other case is just another char to add to the current arg.
					arg.Append(letter);
				}
			}
			if (arg.Length != 0)
			{
				currentArg.Add(arg.ToString());
			}

			var result = new string[currentArg.Count];
			for (var x = 0; x < currentArg.Count; x++)
			{
				result[x] = (currentArg[x]);
			}

			return result;
		}

		#endregion

	}
}
