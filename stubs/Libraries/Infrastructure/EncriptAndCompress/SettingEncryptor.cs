// Stands in for SYNETOR.Infrastructure.EncriptAndCompress.SettingEncryptor (settings encryption): AES, Base64 output.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SYNETOR.Infrastructure.EncriptAndCompress
{
    /// <summary>
    /// 设置加密：AES-256-CBC，随机IV放在密文前，整体Base64编码，输出为一行且不含':'
    /// </summary>
    public static class SettingEncryptor
    {
        private static readonly byte[] Key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("SYNETOR.Infrastructure.SettingEncryptor"));

        public static string Encrypt(string text)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = Key;
                aes.GenerateIV();
                byte[] plain = Encoding.UTF8.GetBytes(text);
                using (var enc = aes.CreateEncryptor())
                    return Convert.ToBase64String(aes.IV.Concat(enc.TransformFinalBlock(plain, 0, plain.Length)).ToArray());
            }
        }

        public static string Decrypt(string text)
        {
            byte[] data = Convert.FromBase64String(text);
            using (var aes = Aes.Create())
            {
                aes.Key = Key;
                aes.IV = data.Take(16).ToArray();
                using (var dec = aes.CreateDecryptor())
                    return Encoding.UTF8.GetString(dec.TransformFinalBlock(data, 16, data.Length - 16));
            }
        }
    }
}
