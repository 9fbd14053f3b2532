namespace APIServices.Models;

/// <summary>A course node in the navigation tree views.</summary>
public class TreeItem
{
    public int Id { get; set; }
    public string Text { get; set; }
    public int? ParentIdValue { get; set; }
    public bool HasChildren { get; set; }
    public string Icon { get; set; }
    public bool Expanded { get; set; }
    public bool isPublished { get; set; }
    public bool IsFinished { get; set; }
}
