/*
 * Wraps a single string in a property named video.
 */
namespace BelraNo.Client.Shared;

public class VideoObject
{
    public string video { get; set; }
}
