/*
 * Contract with paired Load and UnLoad calls that take no arguments and return nothing.
 */
namespace OblaDor.Interfaces
{
    public interface IViewStatusAware
    {
        void Load();

        void UnLoad();
    }
}
