/*
 * Walks a dictionary of course nodes depth-first from the root to build an ordered list of node
 * ids, and keeps a list of visited ids. The constructor runs the build only when initialize is
 * true. Otherwise rootNode and CourseNodeStack stay null until createCourseNodeStack is called.
 * Child lookups always use the dictionary given to the constructor.
 */
using Marvin.Models.Dtos;
using Marvin.Models.Constants;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelraNo.Client.Shared.Classes;
public class CourseContentService
{
    private Dictionary<int, CourseNodeDto> CourseContents { get; set; }
    public CourseNodeDto rootNode { get; set; }
    public LinkedList<int> CourseNodeStack { get; set; }
    public List<int> Visited { get; set; }

    public CourseContentService(Dictionary<int, CourseNodeDto> courseContents, bool initialize, bool includeUnfinished = false)
    {
        CourseContents = courseContents;
        if (initialize)
        {
            rootNode = findRootNode(courseContents);
            CourseNodeStack = createCourseNodeStack(courseContents, includeUnfinished);
        }
    }

    public LinkedList<int> createCourseNodeStack(Dictionary<int, CourseNodeDto> courseContents, bool includeUnfinished = false)
    {
        CourseNodeStack = new();

        rootNode = findRootNode(courseContents);
        
        populateLinkedList(rootNode, includeUnfinished);

        return CourseNodeStack;
    }

    public bool isNewVisitedNode(int newNodeId)
    {
        // A null list means nothing has been visited yet, so every id counts as new.
        return Visited == null ? true : (!Visited.Contains(newNodeId));
    }

    public void addVisitedNode(int newNodeId)
    {
        Visited ??= new();
        Visited.Add(newNodeId);
    }

    private CourseNodeDto findRootNode(Dictionary<int, CourseNodeDto> courseContents)
    {
        // Takes the first node that has no parent, and throws if there is none.
        return courseContents.First(x => x.Value.Parent == null).Value;
    }

    private void populateLinkedList(CourseNodeDto node, bool includeUnfinished = false)
    {
        // A node with no public content is skipped along with its whole subtree unless
        // includeUnfinished is set. The root's children are added, but the root itself never is.
        if (node.ContentDtos.Exists(p => p.PublishStatus == PublishStatusValues.Public) | includeUnfinished)
        {
            if (node.Parent != null)
            {
                this.CourseNodeStack.AddLast(node.CourseNodeId);

            }

            foreach (var id in node.Children)
            {
                // Child ids that are missing from the dictionary are skipped without error.
                if (CourseContents.TryGetValue(id, out var child))
                {
                    populateLinkedList(child, includeUnfinished);
                }
            }
        }

    }
}
