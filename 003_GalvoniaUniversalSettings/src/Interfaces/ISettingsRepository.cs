/*
 * Describes where a settings store lives: its scope and file path.
 */
namespace Galvonia.UniversalSettings.Interfaces
{
    public interface ISettingsRepository
    {
        Scope Scope { get; set; }
        string FileName { get; set; }
    }
}
