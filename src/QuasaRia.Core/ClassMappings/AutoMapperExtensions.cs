/*
 * Adds a chainable Ignore to AutoMapper map configuration: the selected destination member is
 * skipped, and the same expression is returned for further calls.
 */
namespace QuasaRia.Core.ClassMappings
{
    using System;
    using System.Linq.Expressions;

    using AutoMapper;

    public static class AutoMapperExtensions
    {
        public static IMappingExpression<TSource, TDestination> Ignore<TSource, TDestination>(
            this IMappingExpression<TSource, TDestination> map,
            Expression<Func<TDestination, object>> selector)
        {
            map.ForMember(selector, config => config.Ignore());
            return map;
        }
    }
}
