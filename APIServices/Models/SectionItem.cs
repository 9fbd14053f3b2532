using Marvin.Models.Dtos;

namespace APIServices.Models;

/// <summary>A top-level section of a course (a child of the root node).</summary>
public class SectionItem
{
    public string Title { get; set; }
    public CourseNodeDto Node { get; set; }
    public List<ChapterItem> Chapters { get; set; }
}

public class ChapterItem
{
}
