using System;
using System.Text;
using System.Security.Cryptography;

namespace JalroMex
{
    /// <summary>
    /// Cifra e decifra texto com 3DES (chave e vector de MainMod); o texto cifrado vai em Base64.
    /// </summary>
    public class TripleDES
    {
        private TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider();

        public TripleDES(byte[] key, byte[] iv)
        {
            des.Key = key;
            des.IV = iv;
        }

        public string Encrypt(string texto)
        {
            byte[] dados = Encoding.UTF8.GetBytes(texto);
            return Convert.ToBase64String(des.CreateEncryptor().TransformFinalBlock(dados, 0, dados.Length));
        }

        public string Decrypt(string texto)
        {
            byte[] dados = Convert.FromBase64String(texto);
            return Encoding.UTF8.GetString(des.CreateDecryptor().TransformFinalBlock(dados, 0, dados.Length));
        }
    }
}
