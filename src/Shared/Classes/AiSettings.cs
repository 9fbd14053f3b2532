/*
 * Plain container for a content-fill flag, a text amount and a tree depth.
 */
using Marvin.Models.Constants;

namespace BelraNo.Client.Shared.Classes
{
    public class AiSettings
    {
        public bool IsFillNodesContent;
        public TextAmount TextAmount { get; set; }
        public int NodeTreeDepth { get; set; }
    }
}
