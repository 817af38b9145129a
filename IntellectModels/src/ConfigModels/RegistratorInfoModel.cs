/*
 * Registrator node holding host, credentials and several ports, and nesting cameras;
 * IsRecognizeServer makes GetInternalType report RecognizeServer instead of Registrator.
 */
using System.Collections.Generic;

namespace IntellectModels.ConfigModels
{
    public class RegistratorInfoModel : DeviceInfoModel
    {
        public string HostName { get; set; }
        public string Login { get; set; }
        public int Port { get; set; }
        public string Password { get; set; }
		public int RtspPort { get; set; }
        public int HttpServerPort { get; set; }
        public int HttpScriptPort { get; set; }
        public bool IsRecognizeServer { get; set; }
        public List<CameraInfoModel> Nested { get; set; }
	}
}
