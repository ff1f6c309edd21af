// Stand-in for the maker's licence library (namespaces LorlevoServerUtilities and Lorlevo.Helper), which is not
// served: only what 007 InstallCompleter calls. It stores and reads licence records; it grants nothing and makes no key.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Lorlevo.Helper
{
    public class Crypto
    {
        // The code a licence file is encrypted with: a SHA-256 digest of the given text.
        public string EncryptedString(string sText)
        {
            using (SHA256 sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(sText)));
        }
    }
}

namespace LorlevoServerUtilities
{
    public enum LorlevoLicType { Trial, Located, LocalTrial, Updatable, Permanent }

    public enum LorlevoSupportType { Disabled }

    public class ProductInfo
    {
        public const int TrialDays = 30;

        public string Info;
        public string ProductID;
        public LorlevoLicType LicenseType;
        public DateTime TrialExpirationDate;
        public string VersionID;
        public LorlevoSupportType SupportAgreement;
        public DateTime SupportExpirationDate;

        // A local trial runs TrialDays from TrialExpirationDate (InstallCompleter sets it to the install day).
        public bool TrialExpired
        {
            get { return DateTime.Today >= TrialExpirationDate.AddDays(TrialDays); }
        }
    }

    // Records are kept per ProductID at the end of the file, after whatever the file held before:
    // [file][salt 16][IV 16][AES ciphertext][int32 length of salt+IV+ciphertext]["LLR1"].
    public class LorlevoUtilities
    {
        static readonly byte[] Mark = Encoding.ASCII.GetBytes("LLR1");
        string sCode;

        public void SetCode(string sCode)
        {
            this.sCode = sCode;
        }

        public void Read(string sFile, ProductInfo prod, bool bThrowErrors)
        {
            try
            {
                byte[] prefix;
                Dictionary<string, byte[]> records = Load(sFile, out prefix);
                byte[] record;
                if (!records.TryGetValue(prod.ProductID, out record)) return;

                BinaryReader br = new BinaryReader(new MemoryStream(record));
                prod.LicenseType = (LorlevoLicType)br.ReadInt32();
                prod.TrialExpirationDate = new DateTime(br.ReadInt64());
                prod.VersionID = br.ReadBoolean() ? br.ReadString() : null;
                prod.SupportAgreement = (LorlevoSupportType)br.ReadInt32();
                prod.SupportExpirationDate = new DateTime(br.ReadInt64());
            }
            catch
            {
                if (bThrowErrors) throw;
            }
        }

        public bool Write(string sFile, ProductInfo prod)
        {
            try
            {
                byte[] prefix;
                Dictionary<string, byte[]> records = Load(sFile, out prefix);

                MemoryStream ms = new MemoryStream();
                BinaryWriter bw = new BinaryWriter(ms);
                bw.Write((int)prod.LicenseType);
                bw.Write(prod.TrialExpirationDate.Ticks);
                bw.Write(prod.VersionID != null);
                if (prod.VersionID != null) bw.Write(prod.VersionID);
                bw.Write((int)prod.SupportAgreement);
                bw.Write(prod.SupportExpirationDate.Ticks);
                bw.Flush();
                records[prod.ProductID] = ms.ToArray();

                ms = new MemoryStream();
                bw = new BinaryWriter(ms);
                bw.Write(records.Count);
                foreach (KeyValuePair<string, byte[]> r in records)
                {
                    bw.Write(r.Key);
                    bw.Write(r.Value.Length);
                    bw.Write(r.Value);
                }
                bw.Flush();

                byte[] salt = new byte[16];
                using (RandomNumberGenerator rng = RandomNumberGenerator.Create()) rng.GetBytes(salt);
                byte[] block;
                using (Aes aes = NewAes(salt))
                {
                    aes.GenerateIV();
                    byte[] data = ms.ToArray();
                    byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length);
                    block = new byte[salt.Length + aes.IV.Length + cipher.Length];
                    salt.CopyTo(block, 0);
                    aes.IV.CopyTo(block, salt.Length);
                    cipher.CopyTo(block, salt.Length + aes.IV.Length);
                }

                using (FileStream fs = new FileStream(sFile, FileMode.Create, FileAccess.Write))
                {
                    fs.Write(prefix, 0, prefix.Length);
                    fs.Write(block, 0, block.Length);
                    fs.Write(BitConverter.GetBytes(block.Length), 0, 4);
                    fs.Write(Mark, 0, Mark.Length);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        Aes NewAes(byte[] salt)
        {
            if (string.IsNullOrEmpty(sCode)) throw new InvalidOperationException("No code set");
            Aes aes = Aes.Create();
            using (Rfc2898DeriveBytes kdf = new Rfc2898DeriveBytes(sCode, salt, 10000))
                aes.Key = kdf.GetBytes(32);
            return aes;
        }

        // The records the file holds (none if it holds none yet) and the bytes before them.
        Dictionary<string, byte[]> Load(string sFile, out byte[] prefix)
        {
            Dictionary<string, byte[]> records = new Dictionary<string, byte[]>();
            prefix = File.Exists(sFile) ? File.ReadAllBytes(sFile) : new byte[0];
            byte[] all = prefix;
            int n = all.Length;
            if (n < 8 || Encoding.ASCII.GetString(all, n - 4, 4) != Encoding.ASCII.GetString(Mark)) return records;

            int len = BitConverter.ToInt32(all, n - 8);
            if (len < 32 || len > n - 8) throw new InvalidDataException("Damaged licence file");
            int start = n - 8 - len;
            prefix = new byte[start];
            Array.Copy(all, prefix, start);

            byte[] salt = new byte[16], iv = new byte[16];
            Array.Copy(all, start, salt, 0, 16);
            Array.Copy(all, start + 16, iv, 0, 16);
            byte[] data;
            using (Aes aes = NewAes(salt))
            {
                aes.IV = iv;
                data = aes.CreateDecryptor().TransformFinalBlock(all, start + 32, len - 32);
            }

            BinaryReader br = new BinaryReader(new MemoryStream(data));
            for (int i = br.ReadInt32(); i > 0; i--)
            {
                string sID = br.ReadString();
                records[sID] = br.ReadBytes(br.ReadInt32());
            }
            return records;
        }
    }
}
