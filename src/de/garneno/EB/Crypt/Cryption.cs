using de.garneno.Network;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;

namespace de.garneno.EB.Crypt
{
    public class Cryption : MonoBehaviour
    {
        public string publicKeyUrl;

        private RSACryptoServiceProvider rsa;
        private Aes aesKey;
        private Downloader downloader;

        public bool publicKeyLoaded { get; private set; }

        void Awake()
        {
            publicKeyLoaded = false;
            downloader = FindObjectOfType<Downloader>();
            StartCoroutine(GetPublicKey());
        }

        /// <summary>
        /// Makes the session key used by EncryptTexture2D and DecryptWWW on the first call and keeps
        /// it, so the replies of photos processed at the same time can all be decrypted. Call it
        /// before either, and only after publicKeyLoaded is true. Key and IV are packed key first,
        /// 32 + 16 = 48 bytes by default, then RSA-encrypted with PKCS#1 v1.5 padding.
        /// </summary>
        public byte[] CreateEncryptedAES()
        {
            if (aesKey == null) aesKey = AES.CreateKey();

            byte[] encodedAESkey = new byte[aesKey.Key.Length + aesKey.IV.Length];
            System.Buffer.BlockCopy(aesKey.Key, 0, encodedAESkey, 0, aesKey.Key.Length);
            System.Buffer.BlockCopy(aesKey.IV, 0, encodedAESkey, aesKey.Key.Length, aesKey.IV.Length);

            return rsa.Encrypt(encodedAESkey, false);

        }

        public byte[] EncryptTexture2D(Texture2D tex)
        {
            byte[] toEncrypt = tex.EncodeToPNG();
            toEncrypt = AES.Encrypt(toEncrypt, aesKey.Key, aesKey.IV);

            return toEncrypt;
        }

        private byte[] DecryptData(byte[] data)
        {
            return AES.Decrypt(data, aesKey.Key, aesKey.IV);
        }

        public byte[] DecryptWWW(WWW www)
        {
            try
            {
                return DecryptData(www.bytes);
            }
            catch (System.Exception e)
            {
                Debug.LogError("was sent: '" + www.text + "'");
                throw e;
            }
        }

        private IEnumerator GetPublicKey()
        {
            string filePath = Path.Combine(Application.persistentDataPath, "publicKey.pem");
            downloader.QueueDownloadFile(publicKeyUrl, filePath, true);
            // Polls each frame until the downloader reports the file complete; publicKeyLoaded
            // stays false until the PEM is parsed. A failed download is queued again after the
            // download timeout, once the connection is not lost.
            while ((downloader.GetProgressOfDownload(filePath)) < 1.0f)
            {
                if (downloader.downloadsRelProgress[filePath] < 0f)
                {
                    yield return new WaitForSeconds(DownloadParameter.timeout);
                    while (Downloader.ConnectionLost) yield return null;
                    downloader.QueueDownloadFile(publicKeyUrl, filePath, true);
                }
                yield return null;
            }

            rsa = PemReader.GetRSAProviderFromPemFile(filePath);
            publicKeyLoaded = true;
        }
    }
}
