// Stands in for the product's backend API: the before/after course surveys (ISurveyApi). The surveys and their
// questions cannot be made from the client; they are seeded from appsettings.json "CourseSeed".
using Marvin.Models.InputModels;
using MarvinApi.Data;

namespace MarvinApi.Endpoints;

public static class CourseSurveyEndpoints
{
    public static void MapCourseSurveys(this RouteGroupBuilder api)
    {
        // The course's own survey, else the one for every course (CourseId 0); 0 when there is none.
        api.MapGet("courses/{courseId:int}/surveys/{when}", (int courseId, string when, Store store) =>
        {
            lock (store)
            {
                var surveys = store.Surveys.Where(s => string.Equals(s.When, when, StringComparison.OrdinalIgnoreCase)).ToList();
                return (surveys.Find(s => s.CourseId == courseId) ?? surveys.Find(s => s.CourseId == 0))?.Id ?? 0;
            }
        });

        api.MapGet("surveys/{surveyId:int}/taken/{userId:int}", (int surveyId, int userId, Store store) =>
        {
            lock (store) return store.SurveysTaken.LastOrDefault(t => t.SurveyId == surveyId && t.UserId == userId) is { } t ? Results.Ok(t) : Results.NotFound();
        });

        api.MapGet("surveys/{surveyId:int}/questions", (int surveyId, Store store) =>
        {
            lock (store) return store.Surveys.Find(s => s.Id == surveyId) is { } s ? Results.Ok(s.Questions) : Results.NotFound();
        });

        api.MapPost("surveys/answers", (List<SurveyAnswerInputModel> answers, Store store) =>
        {
            lock (store)
            {
                if ((answers ?? new()).Any(a => !store.Surveys.Exists(s => s.Id == a.SurveyId))) return Results.NotFound();
                store.SurveyAnswers.AddRange(answers);
                return Results.Ok();
            }
        });

        api.MapPost("surveys/taken", (SurveyTakenInputModel model, Store store) =>
        {
            lock (store)
            {
                if (!store.Surveys.Exists(s => s.Id == model.SurveyId)) return Results.NotFound();
                store.SurveysTaken.Add(model);
                return Results.Ok();
            }
        });
    }
}
