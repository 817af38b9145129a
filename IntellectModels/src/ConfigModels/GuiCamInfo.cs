/*
 * Flat camera description for display, built from a name and input number, copied from another
 * instance, or left empty.
 */
namespace IntellectModels.ConfigModels
{
    public class GuiCamInfo
    {
        public int Input { get; set; }
        public string Name { get; set; }
        public int Sdn { get; set; }
        public bool Connected { get; set; }
        public bool Enabled { get; set; }
        public bool IsPtz { get; set; }

        public GuiCamInfo(string name, int input)
            {
            Input = input;
            Name = name;
            }

        /// <summary>
        /// Copies Input, Name, Sdn, Connected and Enabled from info; a null info throws
        /// NullReferenceException.
        /// </summary>
        public GuiCamInfo(GuiCamInfo info)
            {
            Input = info.Input;
            Name = info.Name;
            Sdn = info.Sdn;
            Connected = info.Connected;
            Enabled = info.Enabled;
            }
		
        /// <summary>
        /// Chains to the two-argument constructor, so Name starts as an empty string rather than
        /// null.
        /// </summary>
        public GuiCamInfo() : this("", 0)
            { }
    }
}
