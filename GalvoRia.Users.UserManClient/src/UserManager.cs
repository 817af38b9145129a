/*
 * Sends requests to a user-management server over an encrypted request/response channel. Each
 * public method writes the login, password and any arguments with a BinaryWriter and passes the
 * bytes to ProtectedRequest. It then builds its result from the decrypted answer and the tag in
 * the reply header. ProtectedRequest opens the TCP connection when first needed and asks for the
 * server's public key before every request. It derives an AES key by Curve25519 or by CNG
 * elliptic-curve Diffie-Hellman and sends the IV-prefixed ciphertext. The Curve25519 key pair, the
 * ECDH object and a per-server data version are static and shared by all instances; GetUser
 * records that version, and the VNDataStore list methods pass 0 until a GetUser has returned data
 * for the same server.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Net.Sockets;
using GalvoRia.BaseClient;
using GalvoRia.BaseClient.Enums;
using GalvoRia.Realtime.BaseTypes.Enums;
using GalvoRia.Realtime.BaseTypes.Structs;
using GalvoRia.Realtime.RealtimeClient;
using GalvoRia.Users.BaseTypes;

namespace GalvoRia.Users.UserManClient
{
    /// <summary>
    /// Each instance holds at most one connection; Dispose closes it, and because Close nulls the
    /// fields, the next protected request reconnects.
    /// </summary>
    public class UserManager : CtrlClient, IDisposable
    {
        /// <summary>
        /// Curve25519 key pair created once per process, in the first constructor, and shared by
        /// every instance and every server.
        /// </summary>
        private static byte[] my25519PublicKey;
        private static byte[] my25519PrivateKey;
        /// <summary>
        /// Server address in the integer form ClientService uses; it is also the key into
        /// m_Versions.
        /// </summary>
        private int ipAddress;
        /// <summary>
        /// Null until this instance's first key exchange, then true when the server's key is longer
        /// than 32 bytes; it fixes ECDH or Curve25519 for the rest of the instance's life.
        /// </summary>
        private bool? _isECDCServer = null;
        private TcpClient client = null;
        private NetworkStream clientStream = null;
        /// <summary>
        /// Key sent with each Tag.PublicKey request: the Curve25519 key at first, replaced by the
        /// ECDH key once the server proves to use ECDH.
        /// </summary>
        private byte[] myPublicKey = null;

        /// <summary>
        /// Created at most once, under m_lock, by the first instance that meets an ECDH server;
        /// later instances reuse this object and its key pair.
        /// </summary>
        private static System.Security.Cryptography.AsymmetricAlgorithm myECDC = null;
        /// <summary>
        /// Set as a side effect of CreateECDiffieHellmanCng.
        /// </summary>
        private static byte[] myECDCPublicKey = null;
        /// <summary>
        /// Guards the one-time key creation in the constructor and each key exchange with its
        /// encrypted send, so one protected request per process is being sent at a time.
        /// </summary>
        private static object m_lock = new object();
        /// <summary>
        /// Last data version that GetUser received from each server address, read through
        /// m_Version.
        /// </summary>
        private static Dictionary<int, int> m_Versions = new Dictionary<int, int>();

        /// <summary>
        /// Records the address and makes sure the static Curve25519 keys exist; no connection is
        /// opened until the first request.
        /// </summary>
        public UserManager(string IP)
        {
            ipAddress = ClientService.ipAddressToInt32(IP);
            lock (m_lock)
            {
                if (my25519PublicKey == null) // инициализация DH_25519 - один раз
                {
                    // 32 random bytes are clamped into a valid Curve25519 private key before the
                    // public key is computed from it; the null check under the lock makes this
                    // happen once even with concurrent constructors.
                    byte[] privateKey = new byte[32];
                    System.Security.Cryptography.RandomNumberGenerator.Create().GetBytes(privateKey);
                    my25519PrivateKey = Elliptic.Curve25519.ClampPrivateKey(privateKey); // 25519 Private Key
                    my25519PublicKey = Elliptic.Curve25519.GetPublicKey(my25519PrivateKey); // 25519 Public Key
                }
            }
        }

        // IDisposable
        public void Dispose()
        {
            // Only the connection is released; the static keys and versions stay for later
            // instances.
            Close();
        }
        // IDisposable

        private bool ConnectToServer()
        {
            // Connects to the server's RealTime control port; a null client means no connection
            // was made, so false is returned and the stream is left unset.
            client = ClientService.ConnectClient(ipAddress, (int)ControlPort.RealTime);
            if (client == null) return false;
            clientStream = client.GetStream();
            return true;
        }

        private void Close()
        {
            // The stream is closed before the client, and both fields are nulled, which is what
            // makes ProtectedRequest reconnect on its next call.
            if (clientStream != null)
            {
                clientStream.Close();
                clientStream.Dispose();
                clientStream = null;
            }
            if (client != null)
            {
                client.Close();
                client = null;
            }
        }

        /// <summary>
        /// Sends myPublicKey under Tag.PublicKey and returns the server's key; if no key comes back
        /// it drops the connection, reconnects and asks once more, and it returns null if the
        /// reconnect or that second request fails.
        /// </summary>
        private byte[] GetPartnerPublicKey(out ControlHeader header)
        {
            header = ControlHeader.ClearHeader;
            byte[] res = SimpleRequest(clientStream, (ushort)Tag.PublicKey, ControlHeader.ClientID, myPublicKey, out header);
            if (res == null) // на всякий случай, переподключаемся и делаем еще один шанс на получение открытого ключа
            {
                Close();
                if (!ConnectToServer()) return null;
                res = SimpleRequest(clientStream, (ushort)Tag.PublicKey, ControlHeader.ClientID, myPublicKey, out header);
            }
            return res;
        }

        private System.Security.Cryptography.AsymmetricAlgorithm CreateECDiffieHellmanCng()
        {
            System.Security.Cryptography.ECDiffieHellmanCng res = new System.Security.Cryptography.ECDiffieHellmanCng();
            // Hash derivation with SHA-256 makes DeriveKeyMaterial return the 32-byte SHA-256
            // digest of the shared secret, which fits an AES-256 key directly.
            res.KeyDerivationFunction = System.Security.Cryptography.ECDiffieHellmanKeyDerivationFunction.Hash;
            res.HashAlgorithm = System.Security.Cryptography.CngAlgorithm.Sha256;
            // Stores the public key blob in the static field that ProtectedRequest sends in place
            // of the Curve25519 key.
            myECDCPublicKey = res.PublicKey.ToByteArray();
            return res; // ECDC Private Key
        }

        private byte[] ECDCDeriveKeyMaterial(System.Security.Cryptography.CngKey key)
        {
            // Casts the shared static object, so it must run only after CreateECDiffieHellmanCng
            // has set myECDC.
            return ((System.Security.Cryptography.ECDiffieHellmanCng)myECDC).DeriveKeyMaterial(key);
        }

        /// <summary>
        /// Returns the decrypted answer and the reply header, or null with a cleared header when
        /// connecting, the key exchange or the crypto fails.
        /// </summary>
        private byte[] ProtectedRequest(Tag tag, byte[] request, out ControlHeader header)
        {
            header = ControlHeader.ClearHeader;
            // The connection is opened here on first use or after Close; a failed connect returns
            // null with the cleared header.
            if (client == null) if (!ConnectToServer()) return null;

            byte[] Answer = null;
            System.Security.Cryptography.AesCryptoServiceProvider aes = null;
            try
            {
                lock (m_lock)
                {
                    byte[] partnerPublicKey = null;
                    // With a Curve25519 server the reply key is 32 bytes, so _isECDCServer becomes
                    // false and that key is used at once; a longer reply switches to ECDH, and
                    // partnerPublicKey is reset so the key is asked for again, this time sending
                    // our ECDH key.
                    if (!_isECDCServer.HasValue) // первое подключение к серверу (Curve25519 - 32 байта, ECDC - больше)
                    {
                        myPublicKey = my25519PublicKey; // отправляем наш ключ
                        partnerPublicKey = GetPartnerPublicKey(out header); // получить ключ партнера
                        if (partnerPublicKey == null) return null;
                        _isECDCServer = partnerPublicKey.Length > 32;
                        if (_isECDCServer.Value)
                        {
                            if (myECDC == null) // единственная инициализация статического кэша ECDC ключей пользователя
                            {
                                myECDC = CreateECDiffieHellmanCng();
                            }
                            myPublicKey = myECDCPublicKey; // отправляем наш ECDC ключ
                            partnerPublicKey = null;
                        }
                    }
                    // Each later request, and the second step of a first ECDH contact, asks the
                    // server for its key again, so the AES key is derived anew for every request.
                    if (partnerPublicKey == null) // все последующие
                    {
                        partnerPublicKey = GetPartnerPublicKey(out header);
                        if (partnerPublicKey == null) return null;
                    }
                    aes = new System.Security.Cryptography.AesCryptoServiceProvider();
                    if (_isECDCServer.Value)
                    {
                        // The server's key arrives as a CNG ECC public blob and is imported before
                        // the shared key is derived.
                        System.Security.Cryptography.CngKey partnerKey = System.Security.Cryptography.CngKey.Import(partnerPublicKey, System.Security.Cryptography.CngKeyBlobFormat.EccPublicBlob); // ECDC ключ партнера
                        aes.Key = ECDCDeriveKeyMaterial(partnerKey); // will derive an AES key from the first step's shared key
                    }
                    else
                    {
                        // The 32-byte Curve25519 shared secret is used as the AES key as is,
                        // giving AES-256.
                        aes.Key = Elliptic.Curve25519.GetSharedSecret(my25519PrivateKey, partnerPublicKey); // shared key calculation Curve25519
                    }
                    // The provider makes a random IV; it is read once, so the same IV goes into
                    // the frame and is reused when the answer is decrypted.
                    byte[] IV = aes.IV;
                    using (MemoryStream msEncrypt = new MemoryStream())
                    {
                        using (System.Security.Cryptography.CryptoStream csEncrypt = new System.Security.Cryptography.CryptoStream(msEncrypt, aes.CreateEncryptor(),
                            System.Security.Cryptography.CryptoStreamMode.Write))
                        {
                            csEncrypt.Write(request, 0, request.Length);
                            // Closing the CryptoStream writes the final padded block, so the
                            // ciphertext is complete before ToArray.
                            csEncrypt.Close();
                            request = null;
                        }
                        byte[] encryptedData = msEncrypt.ToArray();
                        // The frame is one length byte, the IV, then the ciphertext: a 20-byte
                        // request pads to 32 bytes of ciphertext, and with the 16-byte AES IV the
                        // frame is 1 + 16 + 32 = 49 bytes and starts with 16.
                        request = new byte[1 + IV.Length + encryptedData.Length];
                        request[0] = (byte)IV.Length;
                        Array.Copy(IV, 0, request, 1, IV.Length);
                        Array.Copy(encryptedData, 0, request, 1 + IV.Length, encryptedData.Length);
                        // Sending inside the lock keeps the key exchange and the request that uses
                        // its key back to back on the shared static state.
                        Answer = SimpleRequest(clientStream, (ushort)tag, ControlHeader.ClientID, request, out header);
                    }
                }
                // The answer is decrypted outside the lock, with the same key and IV held in aes;
                // a null answer skips this and is returned as null.
                if (Answer != null) // decrypt encrypted answer
                {
                    using (MemoryStream msUnEncrypt = new MemoryStream())
                    {
                        using (System.Security.Cryptography.CryptoStream csUnEncrypt = new System.Security.Cryptography.CryptoStream(msUnEncrypt, aes.CreateDecryptor(),
                            System.Security.Cryptography.CryptoStreamMode.Write))
                        {
                            csUnEncrypt.Write(Answer, 0, Answer.Length);
                            csUnEncrypt.Close();
                            Answer = null;
                        }
                        Answer = msUnEncrypt.ToArray();
                    }
                }
            }
            catch
            {
                // Any exception in the exchange or in decryption, such as bad padding, becomes a
                // null answer with a cleared header instead of reaching the caller.
                header = ControlHeader.ClearHeader;
                Answer = null;
            }
            finally
            {
                // Clear drops the key material from the provider whether or not the request
                // worked.
                if (aes != null) aes.Clear();
            }
            return Answer;
        }

        /// <summary>
        /// Returns true only for the expected tag; the three access-denied tags throw
        /// AccessViolationException with their message, and any other tag returns false.
        /// </summary>
        private bool CheckAnswerTag(Tag tag, Tag askTag)
        {
            if (tag == askTag) return true;

            switch (tag)
            {
                case Tag.AccessDenied: throw new AccessViolationException("Отказано в доступе!");
                case Tag.AccessDeniedInvalidPassword: throw new AccessViolationException("Отказано в доступе, неверный пароль!");
                case Tag.AccessDeniedNoRights: throw new AccessViolationException("Отказано в доступе, недостаточно прав для выполнения операции!");
            }
            return false;
        }

        /// <summary>
        /// Получение списка серверов
        /// </summary>
        /// <param name="Login">ЛогинS</param>
        /// <param name="Password">Пароль зашифрованный</param>
        /// <returns></returns>
        public string[] GetAllServers(string Login, string Password)
        {
            byte[] request;
            ControlHeader header;
            using (MemoryStream ms = new MemoryStream())
            {
                // BinaryWriter writes each string as a 7-bit length prefix plus UTF-8 bytes, so
                // the login "ab" goes out as 0x02 'a' 'b'; each request in this class begins with
                // login and password in this form.
                BinaryWriter bw = new BinaryWriter(ms);
                bw.Write(Login);
                bw.Write(Password);
                request = ms.ToArray();
            }
            byte[] Answer = ProtectedRequest(Tag.GetAllServers, request, out header);
            request = null;
            // ClientService turns the decrypted answer into the list of server strings.
            string[] strArr = ClientService.ByteArrayToStringArray(Answer);
            Answer = null;
            return strArr;
        }

        /// <summary>
        /// Yields 0 for a server that has not yet returned data to GetUser in this process.
        /// </summary>
        private int m_Version
        {
            get
            {
                lock (m_Versions)
                {
                    if (m_Versions.ContainsKey(ipAddress))
                        return m_Versions[ipAddress];
                }
                return 0;
            }
        }

        /// <summary>
        /// Список всех Администраторов
        /// </summary>
        /// <returns>Список всех Администраторов</returns>
        public VNDataStore GetAllAdministrators(string Login, string Password)
        {
            byte[] request;
            ControlHeader header;
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryWriter bw = new BinaryWriter(ms);
                bw.Write(Login);
                bw.Write(Password);
                request = ms.ToArray();
            }
            byte[] Answer = ProtectedRequest(Tag.GetAllAdministrators, request, out header);
            request = null;
            VNDataStore res = null;
            // A denial throws from CheckAnswerTag, and any other wrong tag leaves the result null;
            // only a matching tag builds the store with the server's recorded version.
            if (CheckAnswerTag((Tag)header.tag, Tag.GetAllAdministrators))
                res = new VNDataStore(Answer, m_Version);
            Answer = null;
            return res;
        }

        /// <summary>
        /// Список всех распильщиков
        /// </summary>
        /// <returns>Список всех распильщиков</returns>
        public VNDataStore GetAllInstallers(string Login, string Password)
        {
            byte[] request;
            ControlHeader header;
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryWriter bw = new BinaryWriter(ms);
                bw.Write(Login);
                bw.Write(Password);
                request = ms.ToArray();
            }
            byte[] Answer = ProtectedRequest(Tag.GetAllInstallers, request, out header);
            request = null;
            VNDataStore res = null;
            if (CheckAnswerTag((Tag)header.tag, Tag.GetAllInstallers))
                res = new VNDataStore(Answer, m_Version);
            Answer = null;
            return res;
        }

        /// <summary>
        /// Проверяет существует ли пользователь с таким логином
        /// </summary>
        /// <param name="Login">Логин администратора</param>
        /// <param name="Password">Пароль администратора</param>
        /// <param name="CheckLogin">Логин пользователя, которого проверяем</param>
        /// <returns>Существует/несуществует</returns>
        public bool CheckUser(string Login, string Password, string CheckLogin)
        {
            byte[] request;
            ControlHeader header;
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryWriter bw = new BinaryWriter(ms);
                bw.Write(Login);
                bw.Write(Password);
                bw.Write(CheckLogin);
                request = ms.ToArray();
            }
            byte[] Answer = ProtectedRequest(Tag.CheckUser, request, out header);
            request = null;
            // The tag check runs first, so a denial throws before the answer is read; the user
            // exists only when the first answer byte is 1.
            return CheckAnswerTag((Tag)header.tag, Tag.CheckUser) && (Answer != null && Answer[0] == 1);
        }

        /// <summary>
        /// Получение конфигурации пользователя через перегрузку метода GetUser
        /// </summary>
        /// <param name="Login">Логин администратора</param>
        /// <param name="Password">Пароль администратора</param>
        /// <param name="result">[out] результат получения конфигурации</param>
        /// <returns>Конфигурация пользователя в виде объекта UserData</returns>
        public UserData GetUser(string Login, string Password, string CheckLogin, out bool result)
        {
            Tag tag;
            UserData ud = GetUser(Login, Password, CheckLogin, out tag);
            // Unlike the Tag overload, this one throws on the access-denied tags and reports any
            // other mismatch as false, while still returning whatever UserData was parsed.
            result = CheckAnswerTag(tag, Tag.GetUser);
            return ud;
        }

        /// <summary>
        /// Получение конфигурации пользователя
        /// </summary>
        /// <param name="Login">Логин администратора</param>
        /// <param name="Password">Пароль администратора</param>
        /// <param name="tag">Тэг указывающий на результат выполнения операции</param>
        /// <returns>Конфигурация пользователя в виде объекта UserData</returns>
        public UserData GetUser(string Login, string Password, string CheckLogin, out Tag tag)
        {
            byte[] request;
            ControlHeader header;
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryWriter bw = new BinaryWriter(ms);
                bw.Write(Login);
                bw.Write(Password);
                bw.Write(CheckLogin);
                request = ms.ToArray();
            }
            byte[] Answer = ProtectedRequest(Tag.GetUser, request, out header);
            request = null;
            // The tag is passed back raw, so the caller decides how to treat denials; this
            // overload never calls CheckAnswerTag.
            tag = (Tag)header.tag;
            UserData ud = null;
            if (Answer != null)
            {
                // A non-null answer is parsed and its version is stored for this server,
                // overwriting any earlier one; m_Version later hands this to VNDataStore.
                ud = UserData.ByteArrayToUserData(Answer);
                lock (m_Versions)
                {
                    m_Versions[ipAddress] = ud.Version;
                }
                Answer = null;
            }
            return ud;
        }

        /// <summary>
        /// Обновление конфигурации пользователя
        /// </summary>
        /// <param name="Login">Логин администратора</param>
        /// <param name="Password">Пароль администратора</param>
        /// <param name="ud">Обновлённая конфигурация пользователя</param>
        /// <returns>true - обновление прошло успешно, false - ошибка</returns>
        public bool UpdateUser(string Login, string Password, UserData ud)
        {
            byte[] request;
            ControlHeader header;
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryWriter bw = new BinaryWriter(ms);
                bw.Write(Login);
                bw.Write(Password);
                ud.WriteUserData(bw);
                request = ms.ToArray();
            }
            // The UserData passed in is disposed as soon as it is written, so the caller must not
            // use it after this call.
            ud.Dispose(); ud = null;
            byte[] Answer = ProtectedRequest(Tag.UpdateUser, request, out header);
            request = null;
            // Success depends only on the reply tag; the answer body is not read.
            return CheckAnswerTag((Tag)header.tag, Tag.UpdateUser);
        }

        /// <summary>
        /// Создание нового пользователя
        /// </summary>
        /// <param name="Login">Логин пользователя</param>
        /// <param name="Password">Пароль пользователя</param>
        /// <param name="ud">UserData созданного пользователя</param>
        /// <returns>true - обновление прошло успешно, false - ошибка</returns>
        public bool CreateNewUser(string Login, string Password, UserData ud)
        {
            byte[] request;
            ControlHeader header;
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryWriter bw = new BinaryWriter(ms);
                bw.Write(Login);
                bw.Write(Password);
                ud.WriteUserData(bw);
                request = ms.ToArray();
            }
            // As in UpdateUser, the caller's UserData is disposed once written, and success is
            // judged from the reply tag alone.
            ud.Dispose(); ud = null;
            byte[] Answer = ProtectedRequest(Tag.CreateNewUser, request, out header);
            request = null;
            return CheckAnswerTag((Tag)header.tag, Tag.CreateNewUser);
        }

        /// <summary>
        /// Список всех пользователей
        /// </summary>
        /// <returns>Список всех пользователей</returns>
        public VNDataStore GetAllUsers(string Login, string Password)
        {
            byte[] request;
            ControlHeader header;
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryWriter bw = new BinaryWriter(ms);
                bw.Write(Login);
                bw.Write(Password);
                request = ms.ToArray();
            }
            byte[] Answer = ProtectedRequest(Tag.GetAllUsers, request, out header);
            request = null;
            VNDataStore res = null;
            // Builds the store only when the tag matches, using the version the last GetUser
            // recorded for this server.
            if (CheckAnswerTag((Tag)header.tag, Tag.GetAllUsers))
                res = new VNDataStore(Answer, m_Version);
            Answer = null;
            return res;
        }

        /// <summary>
        /// Получение фигур для полиэкрана
        /// </summary>
        public byte[] GetPolyscreenShapes(string Login, string Password)
        {
            byte[] request;
            ControlHeader header;
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryWriter bw = new BinaryWriter(ms);
                bw.Write(Login);
                bw.Write(Password);
                request = ms.ToArray();
            }
            byte[] Answer = ProtectedRequest(Tag.GetPolyscreenShapes, request, out header);
            request = null;
            // A tag that neither matches nor throws discards the answer, so null means either
            // failure or no data.
            if (!CheckAnswerTag((Tag)header.tag, Tag.GetPolyscreenShapes)) Answer = null;
            return Answer;
        }

        /// <summary>
        /// Установка фигур для полиэкрана
        /// </summary>
        public bool SetPolyscreenShapes(string Login, string Password, byte[] PolyscreenShapes)
        {
            byte[] request;
            ControlHeader header;
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryWriter bw = new BinaryWriter(ms);
                bw.Write(Login);
                bw.Write(Password);
                // Shapes go as an Int32 length followed by the bytes; a null or empty array sends
                // only a zero length, and a 3-byte array sends 03 00 00 00 and then its bytes.
                int len = PolyscreenShapes == null ? 0 : PolyscreenShapes.Length;
                bw.Write(len);
                if (len > 0) bw.Write(PolyscreenShapes);
                request = ms.ToArray();
            }
            byte[] Answer = ProtectedRequest(Tag.SetPolyscreenShapes, request, out header);
            request = null;
            bool res = CheckAnswerTag((Tag)header.tag, Tag.SetPolyscreenShapes);
            Answer = null;
            return res;
        }

        /// <summary>
        /// Проверяет является ли пользователь установщиком
        /// </summary>
        /// <param name="Login">Login</param>
        /// <param name="Password">Пароль</param>
        /// <returns>Является или не является</returns>
        public bool IsInstaller(string Login, string Password)
        {
            byte[] request;
            ControlHeader header;
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryWriter bw = new BinaryWriter(ms);
                bw.Write(Login);
                bw.Write(Password);
                request = ms.ToArray();
            }
            byte[] Answer = ProtectedRequest(Tag.IsInstaller, request, out header);
            bool res = false;
            // Denials throw, a wrong tag or a missing answer gives false, and only a first answer
            // byte of 1 gives true.
            if (CheckAnswerTag((Tag)header.tag, Tag.IsInstaller) && Answer != null)
                res = Answer[0] == 1;
            Answer = null;
            return res;
        }
        
        /// <summary>
        /// Список всех пользователей в виде строки
        /// </summary>
        /// <returns>Список всех пользователей в виде строки</returns>
        public string GetAllUsersString(string Login, string Password)
        {
            byte[] request;
            ControlHeader header;
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryWriter bw = new BinaryWriter(ms);
                bw.Write(Login);
                bw.Write(Password);
                request = ms.ToArray();
            }
            byte[] Answer = ProtectedRequest(Tag.GetAllUsersString, request, out header);
            // Returns an empty string, not null, when the tag does not match or no answer came.
            string res = string.Empty;
            if (CheckAnswerTag((Tag)header.tag, Tag.GetAllUsersString) && Answer != null)
            {
                res = ClientService.ByteArrayToString(Answer);
            }
            Answer = null;
            return res;
        }
    }
}
