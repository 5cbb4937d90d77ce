#if !SYSTEM_RUNTIME_COMPILERSERVICES_ISREADONLYATTRIBUTE
namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// This attribute may be applied to structs and to struct members. It means that
    /// either the struct itself (in its attribute form) or the member is known to not
    /// modify its state. It is an error to use it on a member not defined within a value type.
    /// If this attribute is set on a struct, all instance members of the struct are effectively
    /// marked IsReadOnly.
    /// </summary>
    [AttributeUsage(AttributeTargets.Struct | AttributeTargets.Method |
        AttributeTargets.Property | AttributeTargets.Event, Inherited = false, AllowMultiple = false)]
    sealed class IsReadOnlyAttribute : Attribute
    {
        public IsReadOnlyAttribute() { }
    }
}
#endif
