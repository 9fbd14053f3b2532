namespace APIServices.Models;

/// <summary>An entry of the node editor's context menu.</summary>
public class ContextMenuItem
{
    public string Text { get; set; }
    public string Icon { get; set; }
    public string CommandName { get; set; }
    public List<ContextMenuItem> Items { get; set; }
    public bool Separator { get; set; }
}
