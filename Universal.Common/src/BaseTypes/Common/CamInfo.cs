namespace Universal.BaseTypes.Common
{
    /// <summary>
    /// One camera of a recorder as reported to the server; the list travels XML-serialised in
    /// RegistratorInfo's CameraInfoList.
    /// </summary>
    public class CamInfo
    {
        public CamInfo()
        {
        }

        public CamInfo(string name, int index)
        {
            Name = name;
            Index = index;
        }

        public string Name { get; set; }
        public int Index { get; set; }
        public bool Connected { get; set; }
        public bool Enabled { get; set; }
        public bool IsPtz { get; set; }
    }
}
