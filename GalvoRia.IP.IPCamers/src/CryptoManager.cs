/*
 * Encrypts and decrypts configuration text with AES keys derived by SHA-256, and guards
 * configuration access with a named mutex. Three static key objects exist. stardard_aes is built
 * on first use from the OS install date and the first disk serial. activation_aes comes from the
 * secret passed to SetSecret, and current_aes from this machine's ComputerInfo with the given
 * channel count. Once SetSecret has run, every Encrypt and Decrypt call also encrypts with
 * activation_aes and then decrypts with current_aes. That round trip returns the input when both
 * keys are equal, and an empty or different string otherwise.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;

namespace GalvoRia.IP.IPCamers
{
    public class CryptoManager
    {
        private static AesCryptoServiceProvider stardard_aes = null;
        private static AesCryptoServiceProvider activation_aes = null;
        private static AesCryptoServiceProvider current_aes = null;

        public static bool NeedCheckActivationKey { get; private set; }
        /// <summary>
        /// Because the mutex is named, any process opening the same name shares this lock.
        /// </summary>
        private static Mutex m_AccessConfigMutex = new Mutex(false, "AccessConfigMutex");

        /// <summary>
        /// Until this runs, NeedCheckActivationKey is false and only the standard layer applies.
        /// The channel count becomes part of the hashed machine info, so the same machine with
        /// another count yields another key.
        /// </summary>
        public static void SetSecret(byte[] ActivationKeySecret, int ChannelCount)
        {
            activation_aes = InitAes(ActivationKeySecret);
            var ci = ComputerInfoManager.GetComputerInfo();
            ci.TotalChannels = ChannelCount;
            current_aes = InitAes(ci.ToByteArray());
            NeedCheckActivationKey = true;            
        }

        /// <summary>
        /// Writes the install date and the first disk serial as length-prefixed strings, gathered
        /// as in ComputerInfoManager. The derived key stays the same as long as these two values
        /// do. A query returning no objects leaves its value empty rather than null.
        /// </summary>
        private static byte[] StardardSecret()
        {
            string installDate = "";
            string diskId = "";
            System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher("SELECT InstallDate FROM Win32_OperatingSystem");

            foreach (System.Management.ManagementObject share in searcher.Get())
            {
                installDate = share["InstallDate"].ToString();
            }

            // Disk drive Information
            System.Management.ManagementObjectSearcher searcherDisk = new System.Management.ManagementObjectSearcher("SELECT SerialNumber FROM Win32_DiskDrive");

            foreach (System.Management.ManagementObject share in searcherDisk.Get())
            {
                try
                {
                    diskId = share["SerialNumber"].ToString();
                    break;
                }
                catch (NullReferenceException)
                {
                    diskId = String.Empty.PadRight(20, (char)10);
                    break;
                }
            }

            byte[] key;

            using (MemoryStream ms = new MemoryStream())
            {
                BinaryWriter writer = new BinaryWriter(ms);
                writer.Write(installDate);
                writer.Write(diskId);
                key = ms.ToArray();
            }
            return key;
        }
                
        /// <summary>
        /// The 32-byte SHA-256 digest becomes the key, so a secret of any length works. The IV is
        /// fixed, so the same secret always rebuilds a matching decryptor and nothing else needs
        /// storing.
        /// </summary>
        private static AesCryptoServiceProvider InitAes(byte[] secret)
        {
            byte[] Key;
            using (SHA256Managed sha256 = new SHA256Managed())
            {                
                Key = sha256.ComputeHash(secret);
            }

            AesCryptoServiceProvider aes = new AesCryptoServiceProvider();            
            aes.Key = Key;
            byte[] IV = new byte[16];
            for (int i = 0; i < 16; i++)
            {
                IV[i] = 0;
            }
            aes.IV = IV;
            return aes;
        }

        /// <summary>
        /// The string is written with a length prefix so Decrypt reads back exactly that string.
        /// The result is Base64 text.
        /// </summary>
        public static string Encrypt(string source, AesCryptoServiceProvider aes)
        {            
            // encode
            byte[] data;
            using (MemoryStream stream = new MemoryStream())
            {
                BinaryWriter writer = new BinaryWriter(stream);
                writer.Write(source);
                data = stream.ToArray();
            }

            data = aes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length);

            return Convert.ToBase64String(data);
        }

        /// <summary>
        /// Applies standard encryption when requested, then the activation round trip when enabled.
        /// stardard_aes is created once and reused.
        /// </summary>
        public static string Encrypt(string data, bool encrypt = false)
        {
            if (encrypt)
            {
                if (stardard_aes == null)
                {
                    stardard_aes = InitAes(StardardSecret());
                }
                data = Encrypt(data, stardard_aes);
            }
            if (NeedCheckActivationKey)
            {
                data = Encrypt(data, activation_aes);
                data = Decrypt(data, current_aes);
            }
            return data;
        }

        /// <summary>
        /// Any failure, such as invalid Base64, a padding error from a wrong key, or a bad length
        /// prefix, is swallowed and yields an empty string.
        /// </summary>
        public static string Decrypt(string encrypted, AesCryptoServiceProvider aes)
        {            
            string plainString = String.Empty;
            try
            {
                var Buffer = Convert.FromBase64String(encrypted);
                Buffer = aes.CreateDecryptor().TransformFinalBlock(Buffer, 0, Buffer.Length);

                using (MemoryStream stream = new System.IO.MemoryStream(Buffer))
                {
                    BinaryReader reader = new BinaryReader(stream);
                    plainString = reader.ReadString();
                }
            }
            catch
            {
            }

            return plainString;
        }


        /// <summary>
        /// Removes the standard layer when requested, then applies the same activation round trip
        /// as Encrypt rather than its inverse. With equal keys, that round trip leaves the text as
        /// it is.
        /// </summary>
        public static string Decrypt(string data, bool decrypt = false)
        {
            if (decrypt)
            {
                if (stardard_aes == null)
                {
                    stardard_aes = InitAes(StardardSecret());
                }
                data = Decrypt(data, stardard_aes);
            }
            if (NeedCheckActivationKey)
            {
                data = Encrypt(data, activation_aes);
                data = Decrypt(data, current_aes);
            }
            return data;
        }

        /// <summary>
        /// Waits without a timeout. An abandoned mutex still grants ownership, so it counts as
        /// taken, while any other exception reports false. ReleaseMutex must be called from the
        /// same thread, and only after a true result.
        /// </summary>
        public static bool EnterMutex()
        {
            bool lockTaken = false;
            try
            {
                lockTaken =  m_AccessConfigMutex.WaitOne();
            }
            catch (AbandonedMutexException)
            {
                lockTaken = true;
            }
            catch
            {
                lockTaken = false;
            }
            return lockTaken;
        }

        public static void ReleaseMutex()
        {
            m_AccessConfigMutex.ReleaseMutex();    
        }
    }
}
