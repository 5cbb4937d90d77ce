/*
 * Attribute that associates a parser type with a field. A field can carry it at most once, and it
 * is not inherited.
 */
using System;

namespace QuasaRia.Core.DSLs
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public class DslParserMappingAttribute : Attribute
    {
        public DslParserMappingAttribute(Type parserType)
        {
            this.ParserType = parserType;
        }

        public Type ParserType { get; private set; }
    }
}
