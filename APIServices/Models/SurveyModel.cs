namespace APIServices.Models;

/// <summary>Form model of the survey page.</summary>
public class SurveyModel
{
}
