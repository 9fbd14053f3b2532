/*
 * Three ordered levels, numbered from 1; default(TextAmount) is 0 and names none of them.
 */
namespace BelraNo.Client.Shared.Classes;

public enum TextAmount
{
    Small = 1,
    Medium,
    Large,
}
