using System;

namespace QuasaRia.Core.Attributes
{
    /// <summary>
    /// Names a .NET data type the marked class applies to.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class DataTypeAttribute : Attribute
    {
        public Type DataType { get; }

        public DataTypeAttribute(Type dataType)
        {
            this.DataType = dataType;
        }
    }
}
