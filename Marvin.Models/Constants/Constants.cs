namespace Marvin.Models.Constants;

// Names sharing a value are synonyms used by different callers. Every group is declared in
// ascending order and starts with its canonical name, which is the one ToString() returns.

/// <summary>
/// Ascending privilege; the code compares roles with &lt; and &gt;=. The sign-in claim carries
/// Student, Author, Teacher, Supervisor or Sysadmin.
/// </summary>
public enum UserRole
{
    None = 0,
    SignedInUser = 0,
    Student = 1,
    STUDENT = 1,
    CourseParticipant = 1,
    Author = 2,
    Editor = 2,
    ContentEditor = 2,
    Teacher = 3,
    Instructor = 3,
    Faculty = 3,
    Supervisor = 4,
    Admin = 4,
    OrganizationAdmin = 4,
    Sysadmin = 5,
    SuperAdmin = 5,
    SystemAdmin = 5,
    SuperUser = 5
}

public enum ContentType
{
    Text = 0,
    Quiz = 1,
    Assessment = 1,
    OpenQuestion = 2,
    Question = 2,
    TextQuestion = 2,
    Goal = 3,
    Goals = 3,
    MathQuestion = 4,
    Exam = 5,
    Category = 6,
    Ekstern = 7,
    HTMLFile = 8,
    UserVariantContent = 9,
    VRHelpContent = 10
}

/// <summary>
/// The editor's variants A/B/C are the learner's Easy/Hard/Medium (1 Simple, 2 Difficult, 3 Normal).
/// </summary>
public enum ContentVariantValues
{
    Original = 0,
    Easy = 1,
    VariantA = 1,
    Hard = 2,
    VariantB = 2,
    Medium = 3,
    VariantC = 3,
    Wimpy = 4,
    Practice = 5,
    Course = 6
}

/// <summary>
/// Unpublishing sets Draft; new generated content is Working, i.e. a draft. Courses send 1 for published, 0 otherwise.
/// </summary>
public enum PublishStatusValues
{
    Draft = 0,
    Working = 0,
    Unpublished = 0,
    Published = 1,
    Publish = 1,
    Public = 1,
    Apporved = 2,
    Archived = 3
}

public enum CommentType
{
    Comment
}
