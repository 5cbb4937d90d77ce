/*
 * Base for units that add their own registrations; IocLoader calls Load once per module type.
 */
using Microsoft.Extensions.DependencyInjection;

namespace QuasaRia.Core.IoC
{
    public abstract class QuasaRiaIocModule
    {
        public abstract void Load(IServiceCollection services);
    }
}
