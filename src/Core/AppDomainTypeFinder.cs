/*
 * Finds the types of the assemblies loaded in the current AppDomain that can be assigned to a
 * given type, such as every card reader implementing ICardReader.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.Core
{
    public class AppDomainTypeFinder
    {
        public IEnumerable<Type> FindClassesOfType<T>(bool onlyConcreteClasses)
        {
            return AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => a.GetTypes())
                .Where(t => typeof(T).IsAssignableFrom(t) && t.IsClass && (!onlyConcreteClasses || !t.IsAbstract))
                .ToList();
        }
    }
}
