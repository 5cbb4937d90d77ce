/*
 * Collects AutoMapper profile types and builds one validated IMapper from them. AddProfile calls
 * chain, and adding a type twice has no effect because the types sit in a set. Build registers
 * each profile and, on modern runtimes, limits which methods AutoMapper may map from.
 */
namespace QuasaRia.Core.ClassMappings
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    using AutoMapper;

    public class MappingsBuilder
    {
        private readonly ISet<Type> profileClasses = new HashSet<Type>();

        public MappingsBuilder AddProfile<T>()
        {
            this.profileClasses.Add(typeof(T));
            return this;
        }

        public IMapper Build()
        {
            var config = new MapperConfiguration(cfg =>
            {
                if (RuntimeInfo.DotNetVersion.IsModern)
                {
                    // Only non-private methods outside System.Linq.dll are considered for
                    // mapping. On older runtimes, AutoMapper's default rule applies.
                    cfg.ShouldMapMethod = ShouldMapMethod;
                }

                foreach (var profileClass in this.profileClasses)
                {
                    cfg.AddProfile(profileClass);
                }
            });
            // Throws when any profile leaves a destination member unmapped, so such errors surface
            // at build time.
            config.AssertConfigurationIsValid();
            return config.CreateMapper();
        }

        private static bool ShouldMapMethod(MethodInfo method)
        {
            bool isPrivate = method.IsPrivate;
            if (isPrivate)
            {
                return false;
            }

            // Module.Name is the module's file name, so methods declared in System.Linq.dll, such
            // as the Enumerable extension methods, are excluded.
            bool isFromDotNet = string.Equals(method.Module.Name, "System.Linq.dll", StringComparison.Ordinal);
            if (isFromDotNet)
            {
                return false;
            }

            return true;
        }
    }
}
