using System;
using System.IO;
using System.Security.Cryptography;

namespace HHTools.AutoUpdate
{
    /// <summary>
    /// Checks a download against its DSA signature (base64, over the file's SHA-1) with the public
    /// key (XML form) shipped beside the executable.
    /// </summary>
    public class AutoUpdaterDSAVerificator
    {
        private DSA m_Provider;

        public static bool ExistsPublicKey(string publicKey)
        {
            return System.IO.File.Exists(KeyPath(publicKey));
        }

        public AutoUpdaterDSAVerificator(string publicKey)
        {
            m_Provider = DSA.Create();
            m_Provider.FromXmlString(System.IO.File.ReadAllText(KeyPath(publicKey)));
        }

        public bool VerifyDSASignature(string signature, string binaryPath)
        {
            byte[] data = System.IO.File.ReadAllBytes(binaryPath);
            return m_Provider.VerifyData(data, Convert.FromBase64String(signature), HashAlgorithmName.SHA1);
        }

        private static string KeyPath(string publicKey)
        {
            return Path.Combine(AppContext.BaseDirectory, publicKey);
        }
    }
}
