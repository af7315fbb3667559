using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Configuration;
using System.Web.Configuration;

namespace SynoLia
{/// <summary>  
 /// Encrypts and decrypts strings with TripleDES using the key from the config file  
 /// </summary>  
    public sealed class CryptorEngine
    {
        /// <summary>  
        /// Encrypt a string with TripleDES. Return the cipher text as Base64  
        /// </summary>  
        /// System.Text.Encoding is used to convert string to an array 
        public static string Encrypt(string toEncrypt, bool useHashing)    //here we declare a static method with two arguments  
        {
            byte[] keyArray;
            // A null input throws ArgumentNullException here, before any setting is read.
            byte[] toEncryptArray = System.Text.Encoding.UTF8.GetBytes(toEncrypt);  //using System.Text to get the byte value of the string.


            System.Configuration.AppSettingsReader settingsReader =
                                               new AppSettingsReader();

            // Encrypt and Decrypt both read the key from the cypEng setting, so changing it leaves
            // older cipher text undecryptable. AppSettingsReader throws if the setting is absent.
            string Key = (string)settingsReader.GetValue("cypEng", typeof(string));
            //If hashing use get hashcode regards to your key  
            if (useHashing)
            {
                MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
                // MD5 always yields 16 bytes, a valid two-part TripleDES key, so any setting
                // length works when hashing.
                keyArray = hashmd5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(Key));   //Always release the resources and flush data of CryptoServive 
                hashmd5.Clear();
            }
            else
                keyArray = System.Text.Encoding.UTF8.GetBytes(Key);

            //set the secret key for the tripleDES algorithm  
            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            // Without hashing, the UTF-8 bytes of the setting must be 16 or 24 long, or this
            // assignment throws.
            tdes.Key = keyArray;
            //mode of operation. there are other 4 modes. We choose ECB(Electronic code Book)  

            tdes.Mode = System.Security.Cryptography.CipherMode.ECB;
            //padding mode(if any extra byte added)  

            tdes.Padding = System.Security.Cryptography.PaddingMode.PKCS7;

            // PKCS7 always pads up to the next 8-byte block: 5 input bytes give 8, and 8 give 16.
            // That becomes 12 or 24 Base64 characters.
            System.Security.Cryptography.ICryptoTransform cTransform = tdes.CreateEncryptor();
            //transform the specified region of bytes array to resultArray  
            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            //Release resources held by TripleDes Encryptor                  
            tdes.Clear();
            //Return the encrypted data into unreadable string format  
            return Convert.ToBase64String(resultArray, 0, resultArray.Length);
        }
        /// <summary>  
        /// Method to decrypt  
        /// </summary>  
        public static string Decrypt(string cipherString, bool useHashing)  //Similar to Encryption  
        {
            byte[] keyArray;

            //get the byte code of the string  
            byte[] toEncryptArray = Convert.FromBase64String(cipherString);
            System.Configuration.AppSettingsReader settingsReader =
                                                new AppSettingsReader();
            string Key = (string)settingsReader.GetValue("cypEng", typeof(string));

            // The flag must match the one used to encrypt, or the derived key differs.
            if (useHashing)
            {
                MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
                keyArray = hashmd5.ComputeHash(Encoding.UTF8.GetBytes(Key));
                //release any resource held by the MD5CryptoServiceProvider  
                hashmd5.Clear();
            }
            else
            {
                keyArray = Encoding.UTF8.GetBytes(Key);
            }
            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            tdes.Key = keyArray;
            tdes.Mode = System.Security.Cryptography.CipherMode.ECB;
            tdes.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
            ICryptoTransform cTransform = tdes.CreateDecryptor();
            // A wrong key or flag usually fails here with a CryptographicException while padding
            // is removed. Otherwise it yields unreadable bytes.
            byte[] resultArray = cTransform.TransformFinalBlock(
                                 toEncryptArray, 0, toEncryptArray.Length);
            tdes.Clear();
            //return the Clear decrypted TEXT  
            return UTF8Encoding.UTF8.GetString(resultArray);
        }
    }
}
