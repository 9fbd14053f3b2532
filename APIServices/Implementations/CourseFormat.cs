namespace APIServices.Implementations;

/// <summary>AI-generated course outline: root first (ParentIdValue null), parents before children, ids from 1.</summary>
public class CourseFormat
{
    public List<Nodes> Nodes { get; set; }
}

public class Nodes
{
    public int Id { get; set; }
    public int? ParentIdValue { get; set; }
    public string Title { get; set; }
    public string Text { get; set; }
}
