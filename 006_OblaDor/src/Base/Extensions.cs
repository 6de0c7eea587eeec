/*
 * Adds a Type extension that reports whether the interfaces returned by GetInterfaces include a
 * given interface type.
 */
using System;
using System.Reflection;

namespace OblaDor.Base
{
    public static class Extensions
    {
        public static bool ImplementsInterface(this Type type, Type ifaceType)
        {
            var ifaces = type.GetInterfaces();
            foreach (var iface in ifaces)
            {
                // Exact Type equality, so an open generic definition never matches a constructed
                // interface such as IList<int>.
                if (iface == ifaceType)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
