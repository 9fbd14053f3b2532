// Stands in for the product's backend API: course node trees, node contents (drafts, variants, publishing),
// import of an exported course, comments and chat bot question logs (ICourseNodeApi).
using System.Security.Claims;
using System.Text.RegularExpressions;
using Marvin.Models.Constants;
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;
using MarvinApi.Data;

namespace MarvinApi.Endpoints;

public static class CourseNodeEndpoints
{
    public static void MapCourseNodes(this RouteGroupBuilder api)
    {
        api.MapGet("courses/{courseId:int}/nodes/published", (int courseId, string culture, Store store) =>
        {
            lock (store) return CourseData.Tree(store, courseId, true, culture);
        });

        api.MapGet("courses/{courseId:int}/nodes", (int courseId, Store store) =>
        {
            lock (store) return CourseData.Tree(store, courseId, false);
        });

        api.MapGet("courses/{courseId:int}/nodes/{nodeId:int}", (int courseId, int nodeId, Store store) =>
        {
            lock (store) return Node(store, courseId, nodeId) is { } n ? Results.Ok(NodeDto(store, n)) : Results.NotFound();
        });

        // A new node goes after previousSiblingId, else before nextSiblingId, else last among the parent's children.
        api.MapPost("courses/{courseId:int}/nodes", (int courseId, CourseNodeInputModel model, Store store) =>
        {
            lock (store)
            {
                if (!store.Courses.Exists(c => c.CourseId == courseId)) return Results.NotFound();
                var parent = model.Parent is int p ? Node(store, courseId, p) : null;
                if (model.Parent != null && parent == null) return Results.BadRequest("Unknown parent node");
                var now = DateTime.UtcNow;
                var node = new StoredNode
                {
                    CourseNodeId = ++store.LastNodeId, CourseId = courseId, Title = model.Title, Parent = model.Parent,
                    Finished = model.Finished, GrowingVariantOrder = model.GrowingVariantOrder, Children = new(), CreateTime = now, LastUpdateTime = now
                };
                store.Nodes.Add(node);
                if (parent != null)
                {
                    int at = parent.Children.IndexOf(model.PreviousSiblingId) is >= 0 and var i ? i + 1
                        : parent.Children.IndexOf(model.NextSiblingId) is >= 0 and var j ? j : parent.Children.Count;
                    parent.Children.Insert(at, node.CourseNodeId);
                }
                CourseData.Relink(store, courseId);
                return Results.Ok(CourseData.ToDto(node, new(), new()));
            }
        });

        api.MapPut("courses/{courseId:int}/nodes/{nodeId:int}", (int courseId, int nodeId, CourseNodeInputModel model, Store store) =>
        {
            lock (store)
            {
                if (Node(store, courseId, nodeId) is not { } node) return Results.NotFound();
                node.Title = model.Title;
                node.Finished = model.Finished;
                node.GrowingVariantOrder = model.GrowingVariantOrder;
                node.LastUpdateTime = DateTime.UtcNow;
                return Results.Ok(NodeDto(store, node));
            }
        });

        // A node with children is refused, except the root: deleting the root clears the whole tree
        // (the client does that before it builds an AI-generated outline).
        api.MapDelete("courses/{courseId:int}/nodes/{nodeId:int}", (int courseId, int nodeId, Store store) =>
        {
            lock (store)
            {
                if (Node(store, courseId, nodeId) is not { } node) return Results.NotFound();
                if (node.Children.Count > 0 && node.Parent != null) return Results.Conflict("Cannot delete node with children");
                var gone = node.Parent == null ? store.Nodes.Where(n => n.CourseId == courseId).Select(n => n.CourseNodeId).ToHashSet() : new() { nodeId };
                store.Nodes.RemoveAll(n => gone.Contains(n.CourseNodeId));
                store.Contents.RemoveAll(c => gone.Contains(c.NodeId));
                foreach (var n in store.Nodes.Where(n => n.CourseId == courseId)) n.Children.Remove(nodeId);
                CourseData.Relink(store, courseId);
                return Results.Ok();
            }
        });

        api.MapPost("courses/{courseId:int}/nodes/{nodeId:int}/contents", (int courseId, int nodeId, string culture, ContentInputModel model, Store store) =>
        {
            lock (store)
            {
                if (Node(store, courseId, nodeId) is null) return Results.NotFound();
                var course = store.Courses.Find(c => c.CourseId == courseId);
                var content = new StoredContent
                {
                    ContentId = CourseData.NextId(store.Contents, c => c.ContentId), CourseId = courseId, NodeId = nodeId,
                    Culture = string.IsNullOrEmpty(culture) ? CourseData.Culture(store, course) : culture, CreateTime = DateTime.UtcNow
                };
                Apply(store, content, model);
                store.Contents.Add(content);
                return Results.Ok(CourseData.ToDto(content));
            }
        });

        // Saves a draft, publishes (the variant's previous published content is archived), unpublishes or comments.
        api.MapPut("courses/{courseId:int}/nodes/{nodeId:int}/contents/{contentId:int}", (int courseId, int nodeId, int contentId, ContentInputModel model, Store store) =>
        {
            lock (store)
            {
                if (store.Contents.Find(c => c.ContentId == contentId && c.NodeId == nodeId && c.CourseId == courseId) is not { } content) return Results.NotFound();
                Apply(store, content, model);
                return Results.Ok(CourseData.ToDto(content));
            }
        });

        api.MapDelete("courses/{courseId:int}/nodes/{nodeId:int}/contents/{contentId:int}", (int courseId, int nodeId, int contentId, Store store) =>
        {
            lock (store)
                return store.Contents.RemoveAll(c => c.ContentId == contentId && c.NodeId == nodeId && c.CourseId == courseId) > 0 ? Results.Ok() : Results.NotFound();
        });

        // Every node of the course keyed by id, with its new parent and sibling links after drag and drop.
        api.MapPut("courses/{courseId:int}/nodes", (int courseId, Dictionary<int, CourseNodeInputModel> nodes, Store store) =>
        {
            lock (store)
            {
                var course = store.Nodes.Where(n => n.CourseId == courseId).ToDictionary(n => n.CourseNodeId);
                var parents = course.Values.ToDictionary(n => n.CourseNodeId, n => nodes.TryGetValue(n.CourseNodeId, out var m) ? m.Parent : n.Parent);
                foreach (var (id, parent) in parents)
                {
                    if (parent is int p && !course.ContainsKey(p)) return Results.BadRequest("Unknown parent node");
                    int? up = parent;
                    for (int steps = 0; up != null; steps++, up = parents[up.Value])
                        if (up == id || steps > parents.Count) return Results.BadRequest("Cannot move node to within itself");
                }
                var oldOrder = CourseData.Ordered(store, courseId).Select(n => n.CourseNodeId).ToList();
                foreach (var node in course.Values)
                {
                    var siblings = parents.Where(x => x.Value == node.CourseNodeId).Select(x => x.Key).ToList();
                    node.Children = Order(siblings, id => nodes.GetValueOrDefault(id), oldOrder);
                }
                foreach (var node in course.Values)
                {
                    node.Parent = parents[node.CourseNodeId];
                    node.LastUpdateTime = DateTime.UtcNow;
                }
                CourseData.Relink(store, courseId);
                return Results.Ok();
            }
        });

        // The client's export: a list of nodes with their contents (node ids of the source course). Imported roots
        // become the root of an empty course, or children of the existing root.
        api.MapPost("courses/{courseId:int}/nodes/import", (int courseId, List<CourseNodeDto> nodes, ClaimsPrincipal user, Store store) =>
        {
            lock (store)
            {
                if (store.Courses.Find(c => c.CourseId == courseId) is not { } course) return Results.NotFound();
                if (nodes == null || nodes.Count == 0) return Results.BadRequest("No nodes");
                var byId = nodes.GroupBy(n => n.CourseNodeId).ToDictionary(g => g.Key, g => g.First());
                var root = store.Nodes.Find(n => n.CourseId == courseId && n.Parent == null);
                var culture = CourseData.Culture(store, course);
                var now = DateTime.UtcNow;
                var made = new Dictionary<int, StoredNode>(); // source node id -> imported node
                StoredNode Import(CourseNodeDto source, StoredNode parent)
                {
                    if (made.ContainsKey(source.CourseNodeId)) return null;
                    var node = made[source.CourseNodeId] = new StoredNode
                    {
                        CourseNodeId = ++store.LastNodeId, CourseId = courseId, Title = source.Title,
                        Parent = parent?.CourseNodeId, Finished = source.Finished, GrowingVariantOrder = source.GrowingVariantOrder,
                        Children = new(), CreateTime = now, LastUpdateTime = now
                    };
                    store.Nodes.Add(node);
                    parent?.Children.Add(node.CourseNodeId);
                    foreach (var c in source.ContentDtos ?? new())
                    {
                        var content = new StoredContent { ContentId = CourseData.NextId(store.Contents, x => x.ContentId), CourseId = courseId, NodeId = node.CourseNodeId, Culture = culture, CreateTime = now };
                        Apply(store, content, new ContentInputModel
                        {
                            ContentType = c.ContentType, ContentVariant = c.ContentVariant, PublishStatus = c.PublishStatus,
                            ContentString = Images(c.ContentString, courseId), SecondColumn = Images(c.SecondColumn, courseId), EstimatedViewTime = c.EstimatedViewTime,
                            LastUpdateAuthorId = CourseData.UserId(user), LastUpdateAuthorComment = c.LastUpdateAuthorComment, Quiz = c.Quiz, TextQuestion = c.TextQuestion
                        }, archive: false);
                        store.Contents.Add(content);
                    }
                    foreach (var id in source.Children ?? new())
                        if (byId.TryGetValue(id, out var child)) Import(child, node);
                    return node;
                }
                foreach (var source in nodes.Where(n => n.Parent == null || !byId.ContainsKey(n.Parent.Value)))
                {
                    var top = Import(source, root);
                    root ??= top;
                }
                // Nodes their parents' Children lists did not name.
                foreach (var source in nodes)
                    Import(source, source.Parent is int p && made.TryGetValue(p, out var parent) ? parent : root);
                CourseData.Relink(store, courseId);
                return Results.Ok();
            }
        });

        api.MapGet("courses/{courseId:int}/nodes/{nodeId:int}/contents/{contentId:int}/comments", (int courseId, int nodeId, int contentId, int userId, Store store) =>
        {
            lock (store)
                return store.Comments.Where(c => c.CourseId == courseId && c.NodeId == nodeId && c.ContentId == contentId && c.UserId == userId)
                    .Select(c => new CourseCommentsDto { Comment = c.Comment }).ToList();
        });

        api.MapPost("comments", (CourseCommentInputModel model, Store store) =>
        {
            lock (store)
            {
                store.Comments.Add(new StoredComment
                {
                    Id = CourseData.NextId(store.Comments, c => c.Id), UserId = model.UserId, CourseId = model.CourseId, NodeId = model.NodeId,
                    ContentId = model.ContentId, Type = model.Type, CreateTime = model.CreateTime, Comment = model.Comment
                });
                return Results.Ok();
            }
        });

        api.MapPost("chatbot-questions", (ChatBotQuestionInputModel model, Store store) =>
        {
            lock (store) store.ChatBotQuestions.Add(model);
            return Results.Ok();
        });
    }

    private static StoredNode Node(Store store, int courseId, int nodeId) => store.Nodes.Find(n => n.CourseNodeId == nodeId && n.CourseId == courseId);

    private static CourseNodeDto NodeDto(Store store, StoredNode n) =>
        CourseData.ToDto(n, store.Contents.Where(c => c.NodeId == n.CourseNodeId).Select(CourseData.ToDto).ToList(), n.Children.ToList());

    /// <summary>Copies the edited fields; quizzes and questions get their own ids. Publishing archives the variant's other published content.</summary>
    private static void Apply(Store store, StoredContent c, ContentInputModel m, bool archive = true)
    {
        c.ContentType = m.ContentType; c.ContentVariant = m.ContentVariant; c.PublishStatus = m.PublishStatus;
        c.ContentString = m.ContentString; c.SecondColumn = m.SecondColumn; c.EstimatedViewTime = m.EstimatedViewTime;
        c.LastUpdateAuthorId = m.LastUpdateAuthorId; c.LastUpdateAuthorComment = m.LastUpdateAuthorComment; c.LastUpdateTime = DateTime.UtcNow;
        var quiz = m.Quiz ?? (m.ContentType == ContentType.Quiz ? new QuizDto { Question = "" } : null);
        if (quiz != null)
            c.Quiz = new QuizDto
            {
                QuizId = c.Quiz?.QuizId ?? CourseData.NextId(store.Contents.Where(x => x.Quiz != null), x => x.Quiz.QuizId),
                Question = quiz.Question, QuestionDiscussion = quiz.QuestionDiscussion, MultipleAnswersAllowed = quiz.MultipleAnswersAllowed,
                Options = (quiz.Options ?? new()).Select(o => new QuizOptionDto { OptionNum = o.OptionNum, OptionText = o.OptionText, IsCorrect = o.IsCorrect }).ToList()
            };
        var question = m.TextQuestion ?? (m.ContentType == ContentType.Question ? new TextQuestionDto { Text = "", Question = "", Explanation = "" } : null);
        if (question != null)
            c.TextQuestion = new TextQuestionDto
            {
                Id = c.TextQuestion?.Id ?? CourseData.NextId(store.Contents.Where(x => x.TextQuestion != null), x => x.TextQuestion.Id),
                Text = question.Text, Question = question.Question, Explanation = question.Explanation
            };
        if (archive && c.PublishStatus == PublishStatusValues.Published)
            foreach (var other in store.Contents.Where(o => o.NodeId == c.NodeId && o.ContentId != c.ContentId && o.ContentVariant == c.ContentVariant
                && o.PublishStatus == PublishStatusValues.Published && string.Equals(o.Culture, c.Culture, StringComparison.OrdinalIgnoreCase)))
                other.PublishStatus = PublishStatusValues.Archived;
    }

    /// <summary>
    /// Siblings in their new order: each one's previous/next sibling ids say who comes before whom; where the
    /// client's links are missing or stale, the old reading order decides.
    /// </summary>
    private static List<int> Order(List<int> siblings, Func<int, CourseNodeInputModel> links, List<int> oldOrder)
    {
        var before = siblings.ToDictionary(id => id, _ => new HashSet<int>());
        foreach (var id in siblings)
        {
            var m = links(id);
            if (m == null) continue;
            if (before.ContainsKey(m.PreviousSiblingId) && m.PreviousSiblingId != id) before[id].Add(m.PreviousSiblingId);
            if (before.ContainsKey(m.NextSiblingId) && m.NextSiblingId != id) before[m.NextSiblingId].Add(id);
        }
        var rank = siblings.ToDictionary(id => id, id => oldOrder.IndexOf(id) is >= 0 and var i ? i : int.MaxValue);
        var result = new List<int>();
        var left = siblings.OrderBy(id => rank[id]).ThenBy(id => id).ToList();
        while (left.Count > 0)
        {
            var next = left.FirstOrDefault(id => before[id].All(result.Contains), left[0]);
            result.Add(next);
            left.Remove(next);
        }
        return result;
    }

    /// <summary>Points the exported images (bare file names, or another course's folder) at this course's folder.</summary>
    private static string Images(string html, int courseId) =>
        string.IsNullOrEmpty(html) ? html : Regex.Replace(html, "<img src=\"(.*?)\"", m =>
        {
            var src = m.Groups[1].Value;
            if (src.Length == 0 || src.StartsWith("data:")) return m.Value;
            var url = src.Contains("://") ? Regex.Replace(src, @"^https://storage\.example/courseblobs/c-\d+/", $"https://storage.example/courseblobs/c-{courseId}/")
                : $"https://storage.example/courseblobs/c-{courseId}/{src}";
            return $"<img src=\"{url}\"";
        });
}
