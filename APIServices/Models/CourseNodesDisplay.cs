using Marvin.Models.Dtos;

namespace APIServices.Models;

/// <summary>A course node as a row of the course overview grid.</summary>
public class CourseNodesDisplay
{
    public int CourseNodeId { get; set; }
    public string Title { get; set; }
    public List<ContentDto> ContentDtos { get; set; }
    public DateTime CreateTime { get; set; }
    public DateTime LastUpdateTime { get; set; }
    public string NodeHierarchyId { get; set; }
    public int NumberOfPublished { get; set; }
    public string ManageRoute { get; set; }
}
