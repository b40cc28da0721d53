/*
 * Encrypts a string with AES under a caller-supplied key and IV and returns it as Base64, and
 * turns such Base64 back into the text. Both methods use zero padding, so the ciphertext length is
 * the UTF-8 byte count rounded up to whole 16-byte blocks. Each call builds and disposes its own
 * Aes instance.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace BLL.Criptografia
{
    public class Criptografia
    { // SEPARA A BLL DE CRIPTOGRAFIA E DESCRIPTOGRAFIA
        public static byte[] Key { get; set; }
        public static byte[] IV { get; set; }

        public static string EncryptString(string textEncrypt, byte[] Key, byte[] IV)
        {
            try
            {
                byte[] objTextEncrypt;

                using (Aes AES = Aes.Create())
                {
                    // Zero padding fills the last block with 0x00 bytes: 5 UTF-8 bytes become one
                    // 16-byte block, which is 24 Base64 characters.
                    AES.Padding = PaddingMode.Zeros;

                    // The key must be 16, 24 or 32 bytes and the IV 16 bytes, or this call throws.
                    ICryptoTransform ENCRY = AES.CreateEncryptor(Key, IV);
                    using (MemoryStream objMemoryStream = new MemoryStream())
                    {
                        using (CryptoStream objCryptoStream = new CryptoStream(objMemoryStream, ENCRY, CryptoStreamMode.Write))
                        {
                            using (StreamWriter objSWriter = new StreamWriter(objCryptoStream))
                            {
                                objSWriter.Write(textEncrypt);
                            }
                            // The array is read only after the writer is disposed, because
                            // disposing it closes the CryptoStream, which writes the final padded
                            // block.
                            objTextEncrypt = objMemoryStream.ToArray();
                        }
                    }
                }

                return Convert.ToBase64String(objTextEncrypt);
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        public static string DecryptString(string textDecrypt, byte[] Key, byte[] IV)
        {
            string retorno = null;
            try
            {
                // Malformed Base64 throws FormatException here, and the catch passes it on to the
                // caller.
                byte[] TextBytes = Convert.FromBase64String(textDecrypt);
                using (Aes AES = Aes.Create())
                {
                    AES.Padding = PaddingMode.Zeros;

                    ICryptoTransform DECRY = AES.CreateDecryptor(Key, IV);
                    using (MemoryStream ObjMemoryStream = new MemoryStream(TextBytes))
                    {
                        using (CryptoStream ObjcryptoStream = new CryptoStream(ObjMemoryStream, DECRY, CryptoStreamMode.Read))
                        {
                            using (StreamReader ObjReader = new StreamReader(ObjcryptoStream))
                            {
                                retorno = ObjReader.ReadToEnd();
                            }
                        }

                    }
                }
                // The decryptor leaves the zero padding in place, so trailing '\0' characters are
                // trimmed to get the text back.
                return retorno.TrimEnd('\0');
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }
    }
}
