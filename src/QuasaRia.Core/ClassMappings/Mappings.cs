/*
 * Static mapping shortcuts that fetch IMapper from IocContainer.Instance on every call and forward
 * to it, so a mapper must be registered there before any of them runs.
 */
namespace QuasaRia.Core.ClassMappings
{
    using System;

    using AutoMapper;

    using QuasaRia.Core.IoC;

    public static class Mappings
    {
        public static Dest Map<Dest>(this object obj)
        {
            return IocContainer.Instance.Get<IMapper>().Map<Dest>(obj);
        }

        public static Dest Map<Src, Dest>(Src obj, Action<IMappingOperationOptions> options)
        {
            return IocContainer.Instance.Get<IMapper>().Map<Src, Dest>(obj, options);
        }

        public static void Map(object source, object destination, Type sourceType, Type destinationType)
        {
            IocContainer.Instance.Get<IMapper>().Map(source, destination, sourceType, destinationType);
        }
    }
}
