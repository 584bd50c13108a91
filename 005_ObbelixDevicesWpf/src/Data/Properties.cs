/*
 * Keeps the user's 2G password setting in an XML file under the cloud storage directory. The
 * password is written only as AES-encrypted hex text, and only when Remember2GPassword is set.
 * Load fills the properties from the file and then decrypts the hex back into Password2G. Save
 * encrypts Password2G first and then writes the whole object, so the stored hash matches the
 * current password.
 */
using System.Text;
using Obbelix.Helpers;
using Obbelix.Helpers.Encrypt;
using System.Xml.Serialization;

#nullable enable

namespace Obbelix.Devices.Wpf.Data
{
    internal sealed class Properties
    {
        [XmlElement]
        public bool Remember2GPassword { get; set; }

        public uint Password2G { get; set; }

        [XmlElement("hash")]
        public string EncryptedPassword2G { get; set; } = null!;

        public void Load()
        {
            if (XmlStorage.LoadFromXmlFile(this, _pathToFile) != null)
            {
                // Password2G is left unchanged when remembering is off, when the hash is empty, or
                // when the decrypted text is not a uint.
                if (this.Remember2GPassword && !string.IsNullOrEmpty(this.EncryptedPassword2G))
                {
                    // The stored bytes are kept as hex text (any bytes round-trip through it).
                    var raw = AesEncryptor.Decrypt(EncryptedPassword2G.FromHexString(), _key, _iv);
                    if (uint.TryParse(raw, out uint pass2G))
                    {
                        this.Password2G = pass2G;
                    }
                }
            }
        }

        public void Save()
        {
            if (this.Remember2GPassword)
            {
                // The password is encrypted as its decimal text so that Load can read it back with
                // uint.TryParse.
                var encrypted = AesEncryptor.Encrypt(Password2G.ToString(), _key, _iv);
                EncryptedPassword2G = encrypted.ToHexString(true);
            }

            XmlStorage.SaveToXmlFile(this, CloudStorage.Default.Actual.DirectoryPath + "/.behaivorsInfo");
        }

        private readonly string _pathToFile = CloudStorage.Default.Actual.DirectoryPath + "/.behaivorsInfo";
        private readonly byte[] _key = Encoding.Default.GetBytes("KEY_PLACEHOLDER_");
        private readonly byte[] _iv = Encoding.Default.GetBytes("IV_PLACEHOLDER__");
    }
}
