using Unity.Lifetime;
using System;

namespace OblaDor.Attributes
{
    public class PelteLioIoc : Attribute
    {
        /// <summary>
        /// Get/Set the way to handle automatic registration of interfaces
        /// </summary>
        public PelteLioIocBehavior Behavior { get; set; }

        /// <summary>
        /// Get/Set the kind of type that is registered
        /// </summary>
        public PelteLioIocType Type { get; set; }

        /// <summary>
        /// Get/Set the lifetime used for the registration
        /// </summary>
        public PelteLioIocLifetime Lifetime { get; set; }

        /// <summary>
        /// With no arguments, the attribute auto-registers the class as a singleton.
        /// </summary>
        public PelteLioIoc(
             PelteLioIocBehavior i_Behavior = PelteLioIocBehavior.AutoRegister,
             PelteLioIocType i_Type = PelteLioIocType.Class,
             PelteLioIocLifetime i_Lifetime = PelteLioIocLifetime.Singleton
            )
        {
            Behavior = i_Behavior;
            Type = i_Type;
            Lifetime = i_Lifetime;
        }

        /// <summary>
        /// Transient creates a new instance for each resolve, and Singleton keeps one instance held
        /// by the container. Any other Lifetime value returns null.
        /// </summary>
        public ITypeLifetimeManager GetLifetimeManager()
        {
            ITypeLifetimeManager lifetimeManager = null;
            switch (Lifetime)
            {
                case PelteLioIocLifetime.Transient:
                    lifetimeManager = new TransientLifetimeManager();
                    break;
                case PelteLioIocLifetime.Singleton:
                    lifetimeManager = new ContainerControlledLifetimeManager();
                    break;
            }
            return lifetimeManager;
        }
    }
}
