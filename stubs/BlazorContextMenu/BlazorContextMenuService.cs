// Stand-in for BlazorContextMenu's IBlazorContextMenuService and AddBlazorContextMenu.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BlazorContextMenu
{
    /// <summary>
    /// Shows and hides the ContextMenu components rendered in this scope, by their Id.
    /// </summary>
    public interface IBlazorContextMenuService
    {
        /// <summary>
        /// Shows the menu at the given page position (pixels); data reaches its OnAppearing handler.
        /// </summary>
        Task ShowMenu(string id, int x, int y, object data);

        Task HideMenu(string id);
    }

    internal class BlazorContextMenuService : IBlazorContextMenuService
    {
        private readonly Dictionary<string, ContextMenu> menus = new Dictionary<string, ContextMenu>();

        internal void Register(ContextMenu menu) => this.menus[menu.Id] = menu;

        internal void Unregister(ContextMenu menu)
        {
            if (this.menus.TryGetValue(menu.Id, out var registered) && registered == menu)
            {
                this.menus.Remove(menu.Id);
            }
        }

        public Task ShowMenu(string id, int x, int y, object data)
        {
            return this.menus.TryGetValue(id, out var menu) ? menu.Show(x, y, data) : Task.CompletedTask;
        }

        public Task HideMenu(string id)
        {
            return this.menus.TryGetValue(id, out var menu) ? menu.Hide() : Task.CompletedTask;
        }
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class BlazorContextMenuServiceCollectionExtensions
    {
        /// <summary>
        /// Registers one IBlazorContextMenuService per scope (per circuit).
        /// </summary>
        public static IServiceCollection AddBlazorContextMenu(this IServiceCollection services)
        {
            return services.AddScoped<BlazorContextMenu.IBlazorContextMenuService, BlazorContextMenu.BlazorContextMenuService>();
        }
    }
}
