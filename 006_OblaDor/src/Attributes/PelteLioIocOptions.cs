/*
 * Attribute options: Ignored skips registration, AutoRegisterProtected survives a singleton reset,
 * and the type option picks class or interface mapping.
 */
namespace OblaDor.Attributes
{
    public enum PelteLioIocBehavior
    {
        AutoRegister,
        AutoRegisterProtected,
        Ignored
    }

    public enum PelteLioIocLifetime
    {
        Singleton,
        Transient
    }

    public enum PelteLioIocType
    {
        Class,
        Interface
    }
}
