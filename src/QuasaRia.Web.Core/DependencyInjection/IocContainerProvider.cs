using QuasaRia.Core.IoC;

namespace QuasaRia.Web.Core.DependencyInjection;

/// <summary>
/// Registered as scoped: puts its own scope's services on the static <see cref="IocContainer"/>
/// for the current async flow, and takes them off again.
/// </summary>
public class IocContainerProvider
{
    private readonly IServiceProvider serviceProvider;

    public IocContainerProvider(IServiceProvider serviceProvider)
    {
        this.serviceProvider = serviceProvider;
    }

    public void InjectScopeForCurrentContext()
    {
        IocContainer.Instance.ScopedServiceProvider = serviceProvider;
    }

    public void ClearScopeForCurrentContext()
    {
        IocContainer.Instance.ScopedServiceProvider = null;
    }
}
