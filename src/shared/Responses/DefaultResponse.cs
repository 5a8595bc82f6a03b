using System.Collections.Generic;

namespace Velrevel.shared.Responses
{
    /// <summary>
    /// The envelope of every server reply: {"result": 0, "response": [{...}, ...]}.
    /// </summary>
    public class DefaultResponse
    {
        public int Result { get; set; }
        public List<Dictionary<string, object>> Response { get; set; }
    }
}
