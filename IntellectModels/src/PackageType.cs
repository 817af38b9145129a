/*
 * Two package kinds, Query 0 and Answer 1; the other members are aliases.
 */
namespace IntellectModels
{
    public enum PackageType
    {
        Query,
        Answer,
        Cmd = Query,
        Command = Query,
        ServerResponse = Answer
    }
}
