/*
 * Encrypts plain text, or a list of strings serialized to XML, with Rijndael under one fixed key
 * and IV held in static fields, and decrypts it again. Every public method goes through DoEncrypt
 * or DoDecrypt. The list methods also pass through SerializeData, or DeSerializeData after
 * decryption. A list encrypted with Encrypt(List) or EncryptData must be read back with
 * DecryptStringsList, while Decrypt returns the raw XML text.
 */
using System.IO;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace MAMInfoHash
{
    public class InfoHasher
    {
        /// <summary>
        /// 32 bytes, so a 256-bit key, shared by every instance and call; output decrypts only
        /// where these same bytes are used.
        /// </summary>
        private static readonly byte[] secretKey =
        {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
        };

        /// <summary>
        /// 16 bytes, matching the default 128-bit block size; because it is reused for every
        /// message, equal plaintexts give equal ciphertext.
        /// </summary>
        private static readonly byte[] secretIv =
            { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        /// <summary>
        /// Encrypts the object's ToString text; an argument whose static type is List&lt;string&gt;
        /// binds to the more specific overload below instead.
        /// </summary>
        public byte[] Encrypt(object data)
        {
            return DoEncrypt(data.ToString());
        }

        public string Decrypt(byte[] encData)
        {
            return DoDecrypt(encData);
        }

        public byte[] Encrypt(List<string> data)
        {
            return DoEncrypt(SerializeData(data));
        }

        public List<string> DecryptStringsList(byte[] encData)
        {
            var decData = DoDecrypt(encData);
            return DeSerializeData(decData);
        }

        public byte[] EncryptData(List<string> data)
        {
            var encData = SerializeData(data);
            return DoEncrypt(encData);
        }

        #region Private 

        private List<string> DeSerializeData(string decData)
        {
            var reader = new StringReader(decData);

            var x = new XmlSerializer(typeof(List<string>));
            var stringsList = (List<string>)x.Deserialize(reader);
            return stringsList;
        }

        private string DoDecrypt(byte[] encData)
        {
            using (var myRijndael = new RijndaelManaged())
            {
                myRijndael.Key = secretKey;
                myRijndael.IV = secretIv;

                var decryptor = myRijndael.CreateDecryptor(myRijndael.Key, myRijndael.IV);

                using (var msDecrypt = new MemoryStream(encData))
                {
                    using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (var srDecrypt = new StreamReader(csDecrypt))
                        {
                            // Reading to the end pulls every block through the decryptor; a wrong
                            // key or damaged input raises an exception here when the padding is
                            // removed.
                            return srDecrypt.ReadToEnd();
                        }
                    }
                }
            }
        }


        private byte[] DoEncrypt(string data)
        {
            byte[] encryptedData = null;

            using (var aesAlg = new RijndaelManaged())
            {
                aesAlg.Key = secretKey;
                aesAlg.IV = secretIv;
                var encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                using (var msEncrypt = new MemoryStream())
                {
                    using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                        {
                            swEncrypt.Write(data);
                        }

                        // Runs only after the StreamWriter is disposed, which disposes the
                        // CryptoStream and flushes the final padded block; reading earlier would
                        // lose that block.
                        encryptedData = msEncrypt.ToArray();
                    }
                }
            }
            return encryptedData;
        }

        private string SerializeData(List<string> data)
        {
            var x = new XmlSerializer(typeof(List<string>));

            var stringWriter = new StringWriter();
            // Writes the XML form that DeSerializeData parses back; a two-item list becomes an
            // ArrayOfString element with two string children.
            x.Serialize(stringWriter, data);
            return stringWriter.ToString();
        }

        #endregion
    }
}
