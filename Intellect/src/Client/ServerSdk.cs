/*
 * Static helpers that talk to a video server's HTTP interface through WebApi. Each builds a URL
 * from host, port and a fixed path and passes the login and password along. They check
 * connectivity, read the version and last event id by cutting fixed prefixes from raw responses,
 * and page through the configuration to collect cameras. They also run macros, switch camera
 * recording, fetch archive intervals for one day, and send PTZ moves or presets. Two parsers map
 * server state ids and event names onto CameraState.
 */
using ESProm.Bastion.IKDv2;
using IntellectModels;
using Intellect.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;


namespace Intellect.Client
{
    public class ServerSdk
    {
        /// <summary>
        /// Returns true when the request returns any non-empty text. Exceptions are logged and
        /// reported as false.
        /// </summary>
        public static bool CheckServerConnected(string host, int port, string login, string password)
        {
            try
            {
                var data = WebApi.GetServerData($"http://{host}:{port}/web2/secure/objectClasses", login, password);
                return !string.IsNullOrEmpty(data);
            }
            catch (Exception ex)
            {
                Utils.SendDebugMessage($"{ex.Message}{ex.StackTrace}{ex.InnerException}");
            }
            return false;
        }

        /// <summary>
        /// The first 10 characters of the raw response are dropped and whitespace is trimmed; a
        /// null response yields null. Exceptions from the request or Substring reach the caller.
        /// </summary>
        public static string GetServerVersion(string host, int port, string login, string password)
        {
            var data = WebApi.GetServerData($"http://{host}:{port}/web2/product/version", login, password);
            var version = data?.Substring(10).Trim();
            return version; }

        /// <summary>
        /// The first 11 characters are skipped, and quotes and closing braces are trimmed from both
        /// ends. A null response yields null.
        /// </summary>
        public static string GetLastEventID(string host, int port, string login, string password)
        {
            var data = WebApi.GetServerData($"http://{host}:{port}/core/GetLastID", login, password);
            var id = data?.Substring(11)?.Trim(new[] { '\"', '}' });
            return id; }

        /// <summary>
        /// Requests configuration pages 1, 2, 3 and onward until a page comes back null or empty.
        /// Only items whose type is exactly "CAM" (case-sensitive) are kept. An item whose extId
        /// fails to parse is logged and skipped without ending the loop. A failed page request ends
        /// paging, and the cameras gathered so far are returned.
        /// </summary>
        public static List<CamInfo> GetServerCams(string host, int port, string login, string password)
        {
            var result = new List<CamInfo>();
            try
            {
                int page = 1;
                while (true)
                {
                    List<ItvDevice> adevice = WebApi.GetServerData<List<ItvDevice>>($"http://{host}:{port}/web2/secure/configuration?page={page++}", login, password);
                    if (adevice == null || adevice.Count == 0) break;
                    foreach (var item in adevice.Where(x=> string.Equals("CAM",x.type)))
                    {
                        try
                        {
                            CameraState state = ParseCamState(item.state?.id);
                            CamInfo device = new CamInfo(item.name, int.Parse(item.extId))
                            {
                                State = state,
                                TelemetryId = item.telemetryId,
                                Connected = state != CameraState.NO_SIGNAL && state != CameraState.NOT_USED
                            };
                            result.Add(device);
                        }
                        catch (Exception ex)
                        {
                            Utils.SendDebugMessage($"{ex.Message}{ex.StackTrace}\n{item?.name}{item?.extId}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.SendDebugMessage($"{ex.Message}{ex.StackTrace}{ex.InnerException}");
            }
            return result;
        }

        public static string GetMacrosLists(string host, int port, string login, string password)
        {
            var data = WebApi.GetServerData($"http://{host}:{port}/web2/secure/actions/", login, password);
            return data;
        }

        /// <summary>
        /// Issues a PUT to React with a MACRO command that runs the given action id and returns
        /// what WebApi reports.
        /// </summary>
        public static bool ExecuteUserAction(string host, int port, string login, string password, int action)
        {
            return WebApi.PutServerRequest($"http://{host}:{port}/intellect_core/React?command=MACRO|{action}|RUN|manual<1>", login, password);
        }

        /// <summary>
        /// enableRec chooses between REC and REC_STOP for the given camera input in the React
        /// command.
        /// </summary>
        public static bool SetCamRecord(string host, int port, string login, string password, bool enableRec, int input, string reg_version)
        {
            string targetData = enableRec ? "REC" : "REC_STOP";
            return WebApi.PutServerRequest($"http://{host}:{port}/intellect_core/React?command=CAM|{input}|{targetData}|manual<1>", login, password);
        }

        /// <summary>
        /// The connected, armed and alarmed ids, with or without the recording suffix, give
        /// CAM_RESUME. The ids disconnected and disabled give NO_SIGNAL. Anything else, including
        /// null, gives NOT_USED.
        /// </summary>
        public static CameraState ParseCamState(string stateId)
        {
            switch (stateId)
            {
                case "connected":
                case "connected_recording":
                case "armed":
                case "armed_recording":
                case "alarmed":
                case "alarmed_recording":
                    return CameraState.CAM_RESUME;//началось живое видео
                case "disconnected":
                case "disabled":
                    return CameraState.NO_SIGNAL;
                default:
                    return CameraState.NOT_USED;

            }
        }

        /// <summary>
        /// Most camera and archive events map to CAM_RESUME, and DETACH and SIGNAL_LOST map to
        /// NO_SIGNAL. MD_START gives ALARM, the frame, file-recording and disc-unmount events give
        /// RECOVER_ALARM, and MD_LIMIT, NEW_OBJECT, BLINDING and TEMPERATURE_ALARM give
        /// SETTINGS_RECEIVED. Unknown names give NOT_USED. Device's conversion turns ALARM,
        /// RECOVER_ALARM and SETTINGS_RECEIVED all into DeviceState.Alarm.
        /// </summary>
        public static CameraState ParseCamStateFromEvents(string stateId)
        {
            switch (stateId)
            {
                case "ARM":
                case "ATTACH":
                case "DISARM":
                case "MD_STOP":
                case "PRINT":
                case "REC":
                case "REC_STOP":
                case "UNBLINDING":
                case "RECORDER_ON":
                case "RECORDER_OFF":
                case "DISC_MOUNT":
                case "FINISHED_AVI_EXPORT":
                case "ARCH_DELETE":
                case "ARCH_PROTECTED":
                case "ARCH_UNPROTECTED":
                case "ARCH_BOOKMARKED":
                case "ARCH_UNBOOKMARKED":
                case "OPEN_FILE":
                case "CLOSE_FILE":
                    return CameraState.CAM_RESUME;//началось живое видео
                case "DETACH":
                case "SIGNAL_LOST":
                    return CameraState.NO_SIGNAL;//не запущено
                case "MD_START":
                    return CameraState.ALARM;
                case "FRAME_SKIPPED":
                case "FILE_REC_ERROR":
                case "DISC_UNMOUNT":
                case "IGNORE_KEEP_NO_LESS":
                    return CameraState.RECOVER_ALARM;
                case "MD_LIMIT":
                case "NEW_OBJECT":
                case "BLINDING":
                case "TEMPERATURE_ALARM":
                    return CameraState.SETTINGS_RECEIVED;
                default:
                    return CameraState.NOT_USED;//ничего не происходит
            }
        }

        /// <summary>
        /// Asks for one day of archive for the camera input, with the date formatted as yyyy-MM-dd
        /// and splitTreshold=1000 in the query. The deserialized list is returned unchanged.
        /// </summary>
        public static List<ArchiveRecords> GetArchiveIntervals(string host, int port, string login, string password, int camInput, DateTime date)
        {
            var archData =
                WebApi
                .GetServerData<List<ArchiveRecords>>
                    ($"http://{host}:{port}/web2/secure/archive/CAM:{camInput}/{date.ToString("yyyy-MM-dd")}?splitTreshold=1000&days=1",
                     login,password);


            return archData;
        }

        /// <summary>
        /// Translates PTZ enum values into server command words. Any value without a case throws
        /// ArgumentException before a request is made, and that exception reaches the caller of
        /// SendPtzCommand.
        /// </summary>
        private static string ParsePtzCmd(PtzCommand cmd)
        {
            switch (cmd)
            {
                case PtzCommand.PTZ_NEAR: return "DOWN";
                case PtzCommand.PTZ_LEFT: return "LEFT";
                case PtzCommand.PTZ_UP: return "UP";
                case PtzCommand.PTZ_FAR: return "RIGHT";
                case PtzCommand.PTZ_LEFT_NEAR: return "LEFT_DOWN";
                case PtzCommand.PTZ_LEFT_FAR: return "LEFT_UP";
                case PtzCommand.PTZ_RIGHT_NEAR: return "RIGHT_DOWN";
                case PtzCommand.PTZ_RIGHT_FAR: return "RIGHT_UP";
                case PtzCommand.PTZ_ZOOM_WIDE: return "ZOOM_IN";
                case PtzCommand.PTZ_ZOOM_NARROW: return "ZOOM_OUT";
                case PtzCommand.PTZ_STOP_ALL: return "STOP";
                default:
                    throw new ArgumentException($"Команда {cmd} не реализована");
            }
        }

        /// <summary>
        /// Sends the command word, camera, PTZ target id and speed as query parameters of a GET to
        /// action.do. Login and password go both in the query and to WebApi. Success requires a
        /// response whose errmsg value is empty.
        /// </summary>
        public static bool SendPtzCommand(string host, int port, string login, string password, int camInput, PtzCommand cmd, string ptzId, int speed)
        {
            string ntlCmd = ParsePtzCmd(cmd);

            var response = WebApi.GetServerData
            (
                $"http://{host}:{port}/web2/secure/video/action.do?" +
                $"version=4.7.8.0&" +
                $"cam.id={camInput}&" +
                $"target=PTZ&" +
                $"targetid={ptzId}&" +
                $"command={ntlCmd}&" +
                $"login={login}&" +
                $"password={password}&" +
                $"speed={speed}",
                login, password);
            if (response == null)
                return false;

            // Example: a response containing "errmsg=" yields an empty message and true, while
            // "errmsg=busy" yields false. A response with no errmsg at all also yields false,
            // because GetErrMsg returns a format description for it.
            return string.IsNullOrEmpty(GetErrMsg(response));
        }

        /// <summary>
        /// Works like SendPtzCommand, but always sends GO_PRESET with the preset number instead of
        /// a movement word.
        /// </summary>
        public static bool SendPtzPreset(string host, int port, string login, string password, int camInput, int preset, string ptzId, int speed)
        {
            var response = WebApi.GetServerData
                ($"http://{host}:{port}/web2/secure/video/action.do?" +
                $"version=4.7.8.0&" +
                $"cam.id={camInput}&" +
                $"target=PTZ&" +
                $"targetid={ptzId}&" +
                $"command=GO_PRESET&" +
                $"preset={preset}&" +
                $"login={login}&" +
                $"password={password}&" +
                $"speed={speed}"
                , login, password);
            if (response == null)
                return false;

            return string.IsNullOrEmpty(GetErrMsg(response));
        }

        /// <summary>
        /// Returns the text after the first separator in the first regex match. When the data does
        /// not match, it returns a non-empty description instead, so callers see a missing errmsg
        /// as an error. With the default pattern, "." stops at a line break, so only the rest of
        /// that line is returned.
        /// </summary>
        private static string GetErrMsg(string data, string regexFormat = @"errmsg=.*", string splitSymb = "=")
        {
            if (!Regex.IsMatch(data, regexFormat))
                return $"Входная строка:\"{data}\" не соответствует формату \"{regexFormat}\"";
            var match = Regex.Match(data, regexFormat).Value;
            var pos = match.IndexOf(splitSymb, StringComparison.Ordinal);
            var errMsg = match.Substring(pos + 1);
            return errMsg;
        }


    }
}
