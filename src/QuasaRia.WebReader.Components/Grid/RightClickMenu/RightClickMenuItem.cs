/*
 * Immutable menu entry built only through its two factories. Create makes a clickable item, and
 * CreateSeperator makes a separator with an empty title, default content and a handler that
 * completes at once.
 */
using Microsoft.AspNetCore.Components;

namespace QuasaRia.WebReader.Components.Grid.RightClickMenu;

public class RightClickMenuItem
{
    public string Title { get; }
    public MarkupString Content { get; }
    public Func<Task> OnClickHandler { get; }
    public bool IsSeperator { get; }

    private RightClickMenuItem(string title, MarkupString content, Func<Task> onClickHandler, bool isSeperator) =>
        (Title, Content, OnClickHandler, IsSeperator) = (title, content, onClickHandler, isSeperator);

    public static RightClickMenuItem Create(string title, MarkupString content, Func<Task> onClickHandler)
        => new RightClickMenuItem(title, content, onClickHandler, false);

    public static RightClickMenuItem CreateSeperator()
        => new RightClickMenuItem(string.Empty, default, () => Task.CompletedTask, true);
}
