/*
 * Loaded is 0 and Unloaded is 1, so default(States) is Loaded.
 */
namespace OblaDor.Base
{
    public enum States
    {
        Loaded,
        Unloaded
    }
}
