namespace Galvonia.UniversalSettings.Interfaces
{
    public enum Scope
    {
        /// <summary>
        /// No folder is mapped for this value when the settings path is built.
        /// </summary>
        Family = 0,
        /// <summary>
        ///  Data will be stored in ProgramData directory 
        /// </summary>
        Machine = 1,
        /// <summary>
        /// Data will be stored in AppData directory
        /// </summary>
        User = 2
    }    
}
