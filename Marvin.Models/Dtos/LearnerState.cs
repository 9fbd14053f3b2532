/*
 * Shapes for a learner-state model. The input carries the user, the current module, previous and
 * current module valuations of boredom, frustration and engagement, and the last learning vector.
 * The output gives the next difficulty level and whether self-estimation applies. StateTransition
 * is the only logic here, and it moves a level one step at a time.
 */
namespace Marvin.Models.Dtos;

/// <summary>Lowest to highest. The two name sets are synonyms.</summary>
public enum DifficultyLevel
{
    Beginner = 0,
    EASIER = 0,
    Intermediate = 1,
    RECOMMENDED_LEVEL = 1,
    Advanced = 2,
    MORE_ADVANCED = 2
}

public static class StateTransition
{
    /// <summary>One level up or down, staying within the defined levels.</summary>
    public static DifficultyLevel GetNextLevel(DifficultyLevel current, bool up)
    {
        // For example, Advanced (2) moved up gives 3, which is clamped back to 2, so the level
        // stays Advanced. Beginner (0) moved down gives -1, which is clamped to 0. Because the
        // synonyms share values, MORE_ADVANCED behaves exactly like Advanced.
        int next = (int)current + (up ? 1 : -1);
        return (DifficultyLevel)Math.Clamp(next, (int)DifficultyLevel.Beginner, (int)DifficultyLevel.Advanced);
    }
}

public enum LearningVectorDirection
{
    CONST
}

public class LearnerStateModelInput
{
    public Common Common { get; set; }
    public Module Module { get; set; }
    public ModuleValuation PreviousModuleSelfValuation { get; set; }
    public ModuleValuation PreviousModuleValuation { get; set; }
    public ModuleValuation CurrentModuleSelfValuation { get; set; }
    public LearningVector PreviousLearningVector { get; set; }
}

public class Common
{
    public int UserId { get; set; }
}

public class Module
{
    public int CurrentNodeId { get; set; }
    public int CourseId { get; set; }
}

public class ModuleValuation
{
    /// <summary>
    /// These are plain ints; no range is enforced here.
    /// </summary>
    public int Boredom { get; set; }
    public int Frustration { get; set; }
    public int Engagement { get; set; }
}

public class LearningVector
{
    public DifficultyLevel DifficultyLevel { get; set; }
    public LearningVectorDirection Direction { get; set; }
}

public class LearnerStateModelOutput
{
    public NextStepOnLearningPath NextStepOnLearningPath { get; set; }
}

public class NextStepOnLearningPath
{
    public bool IsSelfEstimationApplicable { get; set; }
    public DifficultyLevel DifficultyLevel { get; set; }
}
