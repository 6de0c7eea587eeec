/*
 * Settings PelteLioCore registers; a non-empty DefaultViewModelPath is scanned for DLLs.
 */
namespace OblaDor
{
    public interface IPelteLioCoreSettings
    {
        bool IsLazyViewModelLoading { get; set; }

        string DefaultViewModelPath { get; set; }
    }
}
