/*
 * Declares a single shared constant, a pipe name, used wherever that name must match.
 */
namespace IntellectModels
{
    public class CommonConst
    {
        public const string IntellectGuiPipeName = "GUI.IntellectPipe";
    }
}
