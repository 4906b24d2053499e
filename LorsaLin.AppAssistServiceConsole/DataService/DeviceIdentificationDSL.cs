/*
 * Produces a per-machine device identifier that is kept encrypted in the registry. GetDeviceId
 * derives a key from the machine's hardware UUID, or from a UUID stored in (or first written to)
 * the registry, and uses it to read and decrypt the stored identifier through Helper_AesEncryptor.
 * When nothing readable is found, it generates a new identifier, stores its encrypted form and
 * returns it. A stored identifier only decrypts back to itself while the key derived on each run
 * stays the same.
 */
using Microsoft.Win32;
using LorsaLin.AppAssistShared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace LorsaLin.AppAssistServiceConsole
{
    internal sealed class DeviceIdentificationDSL : BaseDSL
    {
        internal DeviceIdentificationDSL(Helper_ILogger helper_Logger) : base(helper_Logger)
        {
        }

        internal string GetDeviceId()
        {
            var storedDeviceIds = new List<string>();
            var key = GetEncryptionKey();
            // For a 32-character key, such as a dash-free UUID or an "N"-format GUID, the IV is
            // the key's first half.
            var iv = key.Substring(0, 16);

            // Priority 1: Registry
            storedDeviceIds.Add(GetAndDecryptExistingDeviceId(() =>
            {
                return RegistryDSL.Read("NT", "DeviceId");
            }, key, iv));
            var needToCreateNewKey = false;

            // A null from the reader stands for several cases: a missing value, a failed
            // decryption, or a decrypted value with characters other than letters and digits. Any
            // of these leads to a fresh identifier.
            if (storedDeviceIds.All(x => string.IsNullOrWhiteSpace(x)))
            {
                helper_Logger.LogFacade("Device Id is not found, so will create new one", System.Diagnostics.EventLogEntryType.Information);
                needToCreateNewKey = true;
            }
            else if (storedDeviceIds.Any(x => x != storedDeviceIds[0]))
            {
                helper_Logger.LogFacade("Device Id is not matched, so will create new one", System.Diagnostics.EventLogEntryType.Information);
                needToCreateNewKey = true;
            }

            if (needToCreateNewKey)
            {
                var freshDeviceId = GenerateNewDeviceId();
                // Only the encrypted form is stored, so reading it back on a later call needs the
                // same key and IV derived then.
                RegistryDSL.Write("NT", "DeviceId", Helper_AesEncryptor.Encrypt(freshDeviceId, key, iv));
                return freshDeviceId;
            }

            return storedDeviceIds[0];
        }

        /// <summary>
        /// Runs the reader and returns the decrypted text only if it is non-blank and made of
        /// letters and digits. A blank stored value, a decryption that throws (logged together with
        /// the exception) or a value with other characters (logged) all yield null.
        /// </summary>
        private string GetAndDecryptExistingDeviceId(Func<string> getDeviceIdDelegate, string key, string iv)
        {
            string encryptedDeviceId = null;
            try
            {
                encryptedDeviceId = getDeviceIdDelegate();
                if (!string.IsNullOrWhiteSpace(encryptedDeviceId))
                {
                    var decryptedDeviceId = Helper_AesEncryptor.Decrypt(encryptedDeviceId, key, iv);
                    if (!string.IsNullOrWhiteSpace(decryptedDeviceId) && decryptedDeviceId.All(x => Char.IsNumber(x) || Char.IsLetter(x)))
                    {
                        return decryptedDeviceId;
                    }
                    else
                    {
                        helper_Logger.LogFacade($"Key: [{encryptedDeviceId}] is corrupted by the user");
                    }
                }
            }
            catch (Exception ex) //decryption fails
            {
                helper_Logger.LogFacade($"Key: [{encryptedDeviceId}] is invalid");
                helper_Logger.LogFacade(ex);
                return null;
            }

            return null;
        }

        private string GenerateNewDeviceId()
        {
            // Two 32-character hex GUIDs around the current UTC tick count; with an 18-digit tick
            // count that is 32 + 18 + 32 = 82 characters, all letters and digits, so it passes the
            // check on read.
            return Guid.NewGuid().ToString("N") + DateTime.UtcNow.Ticks + Guid.NewGuid().ToString("N");
        }

        private string GetEncryptionKey()
        {
            var key = GetMachineUUID()?.Replace("-", string.Empty);
            // A missing UUID, or one made only of uppercase 'F' characters, is not used. The
            // fallback is a GUID kept in the registry, created and stored the first time it is
            // needed so that later runs derive the same key.
            if (string.IsNullOrWhiteSpace(key) || key.All(x => x == 'F'))
            {
                key = RegistryDSL.Read("NT", "UUID");
                if (string.IsNullOrWhiteSpace(key))
                {
                    key = Guid.NewGuid().ToString("N");
                    RegistryDSL.Write("NT", "UUID", key);
                }
            }

            return key;
        }

        /// <summary>
        /// Queries the WMI class Win32_ComputerSystemProduct and returns the first instance's
        /// non-null UUID property as text, or null when no instance has one.
        /// </summary>
        private string GetMachineUUID()
        {
            using var mc = new ManagementClass("Win32_ComputerSystemProduct");
            using var moc = mc.GetInstances();
            foreach (ManagementBaseObject mbo in moc)
            {
                PropertyData propertyData = mbo.Properties["UUID"];
                if (propertyData != null && propertyData.Value != null)
                {
                    return propertyData.Value.ToString();
                }
            }
            return null;
        }
    }
}
