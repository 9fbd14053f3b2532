/*
 * Two values, where Checkbox is 0 and therefore the default.
 */
namespace BelraNo.Client.Shared.Grid;

public enum QuizType
{
    Checkbox,
    Radio
}
