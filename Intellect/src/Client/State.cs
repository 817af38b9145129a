/*
 * Plain holder for a state's id, type and full state text.
 */
namespace Intellect.Client
{
    public class State
    {
        public string id { get; set; }
        public string type { get; set; }
        public string fullState { get; set; }
    }
}
