// Stands in for the product's AI services: course outline and node content generation (ICourseApi), the course
// chat bot (ISemanticKernelApi) and the learner-state model (ILearnerStateModelApi). Plain text processing of
// the input and of the stored course data; no model is called.
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;
using Marvin.Models.Constants;
using Marvin.Models.Dtos;
using MarvinApi.Data;
using Microsoft.AspNetCore.Mvc;

namespace MarvinApi.Endpoints;

public static class CourseAiEndpoints
{
    public static void MapCourseAi(this RouteGroupBuilder api)
    {
        // Text: the prompt's sentences as paragraphs plus its key terms. Quiz and Question: the JSON text the client parses.
        api.MapPost("ai/content", (int type, [FromBody] string prompt) =>
        {
            prompt = (prompt ?? "").Trim();
            var topic = prompt.Length > 0 ? prompt : "this topic";
            var words = KeyWords(topic);
            string text = (ContentType)type switch
            {
                ContentType.Quiz => JsonSerializer.Serialize(Quiz(topic, words)),
                ContentType.Question => JsonSerializer.Serialize(new
                {
                    TextAboveQuestion = $"Think about what you have read on {topic}.",
                    question = $"Explain in your own words: {topic}",
                    Explanation = words.Count > 0 ? $"A good answer mentions {string.Join(", ", words.Take(4))}." : "A good answer explains the topic in your own words."
                }),
                _ => $"*{Title(Sentences(topic).FirstOrDefault() ?? topic)}*\n" + string.Join("\n", Sentences(topic))
                    + (words.Count > 0 ? $"\nKey terms: {string.Join(", ", words.Take(6))}." : "")
            };
            return Results.Ok(text);
        });

        // Outline: the prompt's first sentence names the root and each further sentence becomes a chapter, its
        // comma-separated parts becoming sections. A single sentence is split into chapters by its parts, or else by its key words.
        api.MapPost("ai/course", ([FromBody] string prompt) =>
        {
            prompt = (prompt ?? "").Trim();
            var nodes = new List<object>();
            int Add(int? parent, string title, string text)
            {
                nodes.Add(new { id = nodes.Count + 1, parentIdValue = parent, title = Title(title), text });
                return nodes.Count;
            }
            var sentences = Sentences(prompt);
            var root = Add(null, sentences.FirstOrDefault() ?? "New course", prompt);
            var chapters = sentences.Skip(1).ToList();
            if (chapters.Count == 0)
            {
                var parts = Parts(prompt);
                chapters = parts.Count > 1 ? parts : KeyWords(prompt).Take(5).ToList();
            }
            foreach (var sentence in chapters)
            {
                var chapter = Add(root, sentence, sentence);
                var parts = Parts(sentence);
                if (parts.Count > 1) foreach (var part in parts) Add(chapter, part, part);
            }
            return Results.Ok(new { nodes });
        });

        // Indexes the sentences of the course's published text (one variant, or all when none is given).
        api.MapPost("courses/{courseId:int}/chatbot/prepare", (int courseId, [FromQuery(Name = "contentVariant")] string variant, Store store) =>
        {
            var contentVariant = CourseData.Int(variant);
            lock (store)
            {
                if (!store.Courses.Exists(c => c.CourseId == courseId)) return Results.NotFound();
                store.ChatBotData[$"{courseId}/{contentVariant}"] = CourseData.Published(store, courseId).Values.SelectMany(n => n.ContentDtos)
                    .Where(c => contentVariant == null || (int)c.ContentVariant == contentVariant)
                    .SelectMany(c => new[] { c.ContentString, c.SecondColumn, c.Quiz?.Question, c.Quiz?.QuestionDiscussion, c.TextQuestion?.Text, c.TextQuestion?.Explanation })
                    .SelectMany(html => Sentences(PlainText(html))).Distinct().ToList();
                return Results.Ok();
            }
        });

        // The (at most two) indexed sentences sharing the most key words with the question (the variant's index, else the whole course's).
        api.MapPost("courses/{courseId:int}/chatbot/answer", (int courseId, int contentVariant, [FromBody] string query, Store store) =>
        {
            lock (store)
            {
                if (!store.ChatBotData.TryGetValue($"{courseId}/{contentVariant}", out var sentences) && !store.ChatBotData.TryGetValue($"{courseId}/", out sentences))
                    return "The course material has not been prepared for the chat bot yet. Please ask the course author to synchronize it.";
                var asked = KeyWords(query).ToHashSet();
                var scored = sentences.Select(s => (s, score: Words(s).Distinct().Count(asked.Contains))).Where(x => x.score > 0).ToList();
                var best = scored.Where(x => x.score == scored.Max(y => y.score)).Take(2).Select(x => x.s).ToList();
                return best.Count == 0 ? "I could not find anything about that in this course." : string.Join(" ", best);
            }
        });

        // Proposes the next level from the module's quizzes: up when mostly right, down when mostly wrong.
        api.MapPost("learner-state", (LearnerStateModelInput input, Store store) =>
        {
            lock (store)
            {
                var current = input.PreviousLearningVector?.DifficultyLevel ?? DifficultyLevel.Intermediate;
                var node = store.Nodes.Find(n => n.CourseNodeId == input.Module?.CurrentNodeId);
                // The module: the child of the root that holds the node.
                while (node?.Parent != null && store.Nodes.Find(n => n.CourseNodeId == node.Parent)?.Parent != null) node = store.Nodes.Find(n => n.CourseNodeId == node.Parent);
                var module = node == null ? new HashSet<int>() : CourseStatisticEndpoints.Subtree(store, node.CourseNodeId);
                var answers = store.QuizAnswers.Where(a => a.UserId == input.Common?.UserId && store.Contents.Exists(c => c.ContentId == a.ContentId && module.Contains(c.NodeId)))
                    .GroupBy(a => a.QuizId).Select(g => g.Last().CorrectAnswer).ToList();
                double right = answers.Count == 0 ? 0.5 : answers.Count(r => r) / (double)answers.Count;
                var next = right >= 0.75 ? StateTransition.GetNextLevel(current, true) : right <= 0.4 ? StateTransition.GetNextLevel(current, false) : current;
                return new LearnerStateModelOutput { NextStepOnLearningPath = new NextStepOnLearningPath { IsSelfEstimationApplicable = true, DifficultyLevel = next } };
            }
        });
    }

    /// <summary>Four options from the prompt's key words; the most frequent one is the right answer.</summary>
    private static object Quiz(string topic, List<string> words)
    {
        var options = words.Take(4).ToList();
        foreach (var filler in new[] { "None of these", "All of these", "Something else" })
            if (options.Count < 4) options.Add(filler);
        if (options.Count < 4) options.Add("I do not know");
        var right = words.Count > 0 ? words[0] : options[0];
        object Answer(int i) => new { AnswerDescription = options[i], isCorrect = options[i] == right };
        return new { Question = $"Which term is central to: \"{topic}\"?", Answer1 = Answer(0), Answer2 = Answer(1), Answer3 = Answer(2), Answer4 = Answer(3) };
    }

    private static List<string> Sentences(string text) =>
        Regex.Split(text ?? "", @"(?<=[.!?])\s+|\n+").Select(s => s.Trim()).Where(s => s.Any(char.IsLetter)).ToList();

    private static List<string> Parts(string sentence) =>
        Regex.Split(sentence.TrimEnd('.', '!', '?'), @",|;|:|\band\b").Select(s => s.Trim()).Where(s => s.Length > 2).ToList();

    private static IEnumerable<string> Words(string text) =>
        Regex.Matches((text ?? "").ToLowerInvariant(), @"\p{L}[\p{L}\p{N}'-]*").Select(m => m.Value).Where(w => w.Length > 2);

    private static readonly HashSet<string> Common = new() { "about", "also", "been", "from", "have", "into", "more", "only", "other", "over", "some", "such", "than", "that", "their", "them", "then", "there", "these", "they", "this", "were", "what", "when", "which", "while", "will", "with", "your" };

    /// <summary>The prompt's longer words (common ones left out), most frequent first.</summary>
    private static List<string> KeyWords(string text) =>
        Words(text).Where(w => w.Length > 3 && !Common.Contains(w)).GroupBy(w => w).OrderByDescending(g => g.Count()).ThenByDescending(g => g.Key.Length).Select(g => g.Key).ToList();

    /// <summary>At most six words, first letter upper case, without the closing stop.</summary>
    private static string Title(string text)
    {
        var words = text.TrimEnd('.', '!', '?').Split(' ', StringSplitOptions.RemoveEmptyEntries).Take(6).ToList();
        var title = string.Join(' ', words);
        return title.Length == 0 ? "Untitled" : char.ToUpperInvariant(title[0]) + title[1..];
    }

    private static string PlainText(string html) =>
        string.IsNullOrEmpty(html) ? "" : WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(html, @"<(br|/p|/div|/li|/h\d)[^>]*>", "\n"), "<[^>]+>", " "));
}
