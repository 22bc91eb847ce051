// Stand-in for the phone's ProtectedData (DPAPI, which is Windows only): AES-GCM under a random key
// made on first use and kept per user in the local application data folder.
using System.IO;
using System.Linq;

namespace System.Security.Cryptography
{
    public static class ProtectedData
    {
        private static byte[] key;

        private static byte[] Key
        {
            get
            {
                if (key != null) return key;
                var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "PrivateCamera");
                var file = Path.Combine(folder, "protect.key");
                if (!File.Exists(file))
                {
                    Directory.CreateDirectory(folder);
                    File.WriteAllBytes(file, RandomNumberGenerator.GetBytes(32));
                }
                return key = File.ReadAllBytes(file);
            }
        }

        public static byte[] Protect(byte[] userData, byte[] optionalEntropy)
        {
            var nonce = RandomNumberGenerator.GetBytes(12);
            var tag = new byte[16];
            var cipher = new byte[userData.Length];
            using (var aes = new AesGcm(Key, 16)) aes.Encrypt(nonce, userData, cipher, tag, optionalEntropy);
            return nonce.Concat(tag).Concat(cipher).ToArray();
        }

        /// <summary>Throws CryptographicException for data that this key did not protect.</summary>
        public static byte[] Unprotect(byte[] encryptedData, byte[] optionalEntropy)
        {
            if (encryptedData.Length < 28) throw new CryptographicException("The data is not protected data.");
            var plain = new byte[encryptedData.Length - 28];
            using (var aes = new AesGcm(Key, 16))
                aes.Decrypt(encryptedData.AsSpan(0, 12), encryptedData.AsSpan(28), encryptedData.AsSpan(12, 16), plain, optionalEntropy);
            return plain;
        }
    }
}
