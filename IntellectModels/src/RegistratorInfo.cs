/*
 * Registrator description combining RegistratorInfoModel's host, port and credential fields with
 * Connected, IsActive and State values and an AvailableCams list of GuiCamInfo entries.
 */
using IntellectModels.ConfigModels;
using System.Collections.Generic;

namespace IntellectModels
{
    public class RegistratorInfo
    {
        public bool Connected { get; set; }
        public string HostName { get; set; }
        public int Port { get; set; }
		public int RtspPort { get; set; }
        public int HttpServerPort { get; set; }
        public int HttpScriptPort { get; set; }

        public string Name { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public bool IsActive { get; set; }
        public RegistratorState State { get; set; }
        public int Sdn { get; set; }
        public List<GuiCamInfo> AvailableCams { get; set; }   
    }
}
