using System.Xml;
using System.Collections.Generic;
using GalvoRia.BaseClient;
using GalvoRia.Realtime.BaseTypes.Enums;
using GalvoRia.Users.BaseTypes;
using GalvoRia.Users.BaseTypes.Enums;

namespace GalvoRia.Users.UserManClient
{
    public delegate void OnAuthorizeErrorDelegate(string ErrorMessage);

    public class AuthentificationHelper
    {
        /// <summary>
        /// Событие возвращает строку с текстом об ошибке авторизации
        /// </summary>
        public static event OnAuthorizeErrorDelegate OnAuthorizeError = null;

        private static Dictionary<string, UserManager> managers = new Dictionary<string, UserManager>();

        /// <summary>
        /// Получение информации о пользователе
        /// </summary>
        /// <param name="ip">IP адрес VNServer</param>
        /// <param name="Login">Логин пользователя</param>
        /// <param name="Password">Пароль пользователя</param>
        /// <param name="ShowMessage">Показывать сообщения об ошибках или нет</param>
        /// <param name="IgnoreError">Игнорировать ошибу связи с сервером авторизации</param>
        /// <param name="CurrentUserGroup">Группа пользователя</param>
        /// <param name="Privilege">Левелы оперативных полномочий</param>
        /// <param name="FN">Имя</param>
        /// <param name="SN">Отчество</param>
        /// <param name="LN">Фамилия</param>
        /// <param name="UserConfig">Конфигурация пользователя</param>
        /// <returns></returns>
        public static bool Authorize(string ip, string Login, string Password, bool ShowMessage, bool IgnoreError,
            out UserGroup CurrentUserGroup, out string FN, out string SN, out string LN,
            out string UserConfig, out Dictionary<UserPrivilege, long[]> Privilege)
        {
            CurrentUserGroup = UserGroup.User;
            FN = "";
            SN = "";
            LN = "";
            UserConfig = "";
            Privilege = new Dictionary<UserPrivilege, long[]>();

            UserManager m;
            lock (managers)
            {
                if (managers.ContainsKey(ip))
                {
                    m = managers[ip];
                }
                else
                {
                    m = new UserManager(ip);
                    managers.Add(ip, m);
                }
            }

            Tag tag; Users.BaseTypes.UserData ud = m.GetUser(Login, Password, Login, out tag);
            if (tag != Tag.GetUser) // повторная попытка при неудаче
            {
                System.Threading.Thread.Sleep(1000); // timeout 1 sec
                ud = m.GetUser(Login, Password, Login, out tag);
            }
            m = null;
            string errorMessage = null;
            bool res = false;
            if (ud != null)
            {
                if (ud.Fdel)
                {
                    if (ShowMessage)
                        errorMessage = "Учетная запись заблокирована. Обратитесь к начальнику смены";
                }
                else
                {
                    CurrentUserGroup = ud.CurrentUserGroup;
                    FN = ud.FN;
                    SN = ud.SN;
                    LN = ud.LN;

                    UserConfig = ud.UserConfig;
                    Privilege.Add(UserPrivilege.RecordControl, ud.RecordStateChangeAvailable);
                    Privilege.Add(UserPrivilege.PTZControl, ud.PTZControlAvailable);
                    res = true;
                }
                ud.Dispose();
                ud = null;
            }
            else
            {
                if (IgnoreError && tag == Tag.Error)
                    res = true;
                else
                    if (ShowMessage)
                    {
                        switch (tag)
                        {
                            case Tag.Error: errorMessage = "Сервер авторизации недоступен!"; break;
                            case Tag.AccessDeniedInvalidPassword: errorMessage = "Отказано в доступе, неверный пароль!"; break;
                            case Tag.AccessDeniedNoRights: errorMessage = "Отказано в доступе, недостаточно прав для выполнения операции!"; break;
                        }
                    }
            }
            if (!res && ShowMessage && OnAuthorizeError != null)
            {
                if (errorMessage == null) errorMessage = "Неверные учетные данные!";
                OnAuthorizeError(errorMessage);
            }
            errorMessage = null;
            return res;
        }

        /// <summary>
        /// Получение информации о пользователе
        /// </summary>
        /// <param name="ip">IP адрес VNServer</param>
        /// <param name="Login">Логин пользователя</param>
        /// <param name="Password">Пароль пользователя</param>
        /// <returns></returns>
        public static bool Authorize(string ip, string Login, string Password)
        {
            UserGroup CUG;
            string FN, SN, LN, UserConfig;
            Dictionary<UserPrivilege, long[]> dp;
            bool res = Authorize(ip, Login, Password, false, false, out CUG, out FN, out SN, out LN, out UserConfig, out dp);
            FN = SN = LN = UserConfig = "";
            return res;
        }

        /// <summary>
        /// Получение информации о пользователе
        /// </summary>
        /// <param name="ip">IP адрес VNServer</param>
        /// <param name="Login">Логин пользователя</param>
        /// <param name="Password">Пароль пользователя</param>
        /// <param name="CurrentUserGroup">Группа пользователя</param>
        /// <param name="UserConfig">Конфигурация пользователя</param>
        /// <returns></returns>
        public static bool Authorize(string ip, string Login, string Password,
            out UserGroup CurrentUserGroup, out string UserConfig)
        {
            string FN, SN, LN;
            Dictionary<UserPrivilege, long[]> dp;
            return Authorize(ip, Login, Password, true, false, out CurrentUserGroup, out FN, out SN, out LN, out UserConfig, out dp);
        }

        /// <summary>
        /// Получение информации о пользователе
        /// </summary>
        /// <param name="ip">IP адрес VNServer</param>
        /// <param name="UseRetranslator">Использовать ретранслятор или нет</param>
        /// <param name="Login">Логин пользователя</param>
        /// <param name="Password">Пароль пользователя</param>
        /// <param name="CurrentUserGroup">Группа пользователя</param>
        /// <param name="UserConfig">Конфигурация пользователя</param>
        /// <param name="Privilege">Левелы оперативных полномочий</param>
        /// <param name="Restore">true - если перед выходом из метода следует вернуть строку ретранслятора в первоначальное состояние(для GalvoRia.exe), false - оставить строку ретранслятора такой, какой её установил метод(для ASUServer.exe)</param>
        /// <returns></returns>
        public static bool Authorize(string ip, bool UseRetranslator,
            string Login, string Password,
            out UserGroup CurrentUserGroup, out string UserConfig, out Dictionary<UserPrivilege, long[]> Privilege, bool Restore = false)
        {
            int ip_i = ClientService.ipAddressToInt32(ip);
            bool haveRetranslator = ClientService.Retranslators.ContainsKey(ip_i);
            if (!haveRetranslator && UseRetranslator)
            {
                ClientService.SetRetranslator(ip_i);
            }
            else
                if (haveRetranslator && !UseRetranslator)
                {
                    ClientService.Retranslators.Remove(ip_i);
                }
            string FN, SN, LN;
            bool Result = Authorize(ip, Login, Password, true, false, out CurrentUserGroup, out FN, out SN, out LN, out UserConfig, out Privilege);
            if (!Result || (Result && Restore)) // возвращать ли строку ретранслятора в начальное состояние
                if (haveRetranslator && !UseRetranslator)
                {
                    ClientService.SetRetranslator(ip_i);
                }
                else
                    if (!haveRetranslator && UseRetranslator)
                    {
                        ClientService.Retranslators.Remove(ip_i);
                    }

            return Result;
        }

        /// <summary>
        /// Получение ФИО пользователя
        /// </summary>
        /// <param name="sIP">IP адрес компьютера</param>
        /// <param name="Login">Логин пользователя</param>
        /// <param name="Password">Пароль пользователя (передается в транслитерированном виде)</param>
        /// <param name="FIO">Фамилия Имя Отчество пользователя</param>
        public static void DefineFIO(string sIP, string Login, string Password, ref string FIO)
        {
            UserGroup CurrentUserGroup;
            string UserConfig;
            string FN, SN, LN;
            Dictionary<UserPrivilege, long[]> dp;

            if (Authorize(sIP, Login, Password, false, false, out CurrentUserGroup, out FN, out SN, out LN, out UserConfig, out dp))
            {
                FIO = string.Format("{0} {1} {2}", LN, FN, SN);
                FN = ""; SN = ""; LN = ""; UserConfig = "";
            }
        }

        public static bool NewProfile(string ip, string Login, string Password, string prevXml, Dictionary<UserPrivilege, long[]> prevPrivilege,
            out bool newConfig)
        {
            newConfig = false;
            UserGroup CurrentUserGroup;
            string UserConfig;
            string FN, SN, LN;
            Dictionary<UserPrivilege, long[]> dp;

            if (!Authorize(ip, Login, Password, true, true, out CurrentUserGroup, out FN, out SN, out LN, out UserConfig, out dp))
                return true;
            else if (UserConfig == "") return false;
            FN = ""; SN = ""; LN = "";

            if (!UserData.IsEqualPrivilege(dp[UserPrivilege.RecordControl], prevPrivilege[UserPrivilege.RecordControl]) ||
                !UserData.IsEqualPrivilege(dp[UserPrivilege.PTZControl], prevPrivilege[UserPrivilege.PTZControl]))
            {
                newConfig = true;
                return true;
            }

            bool res = false;
            XmlDocument xd = new XmlDocument();
            xd.XmlResolver = null;
            xd.LoadXml(UserConfig);
            if (xd.InnerXml != prevXml)
            {
                newConfig = true;
                res = true;
            }
            UserConfig = "";
            xd = null;
            return res;
        }
    }
}
