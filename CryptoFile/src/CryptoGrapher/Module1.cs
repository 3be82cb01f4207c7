using System;
using Microsoft.VisualBasic;

namespace CryptoGrapher
{
    internal static class Module1
    {
        /// <summary>
        /// Encryption is used when neither -D nor -E is given.
        /// </summary>
        private static CryptEnum _cm = CryptEnum.Encrypt;
        private static string _file = "";

        public static CryptEnum CryptMode
        {
            get
            {
                return _cm;
            }
            set
            {
                _cm = value;
            }
        }

        public static string FileName
        {
            get
            {
                return _file;
            }
            set
            {
                _file = value;
            }
        }

        [STAThread]
        public static void Main(string[] args)
        {
            System.Text.RegularExpressions.Regex fRegEx = new System.Text.RegularExpressions.Regex(@"[.:\\/]");
            string Str;
            string sData1;
            System.IO.StreamWriter fStream = null;
            System.IO.StreamReader rStream;

            foreach (string arg in args)
            {
                // Any argument containing '.', ':', '\' or '/' is taken as the file path, and
                // anything else as a flag. If several paths are given, the last one wins.
                if (fRegEx.IsMatch(arg)) //file found
                {
                    // The output file is refused as input because it is deleted before the input
                    // is read.
                    if (Strings.UCase(System.IO.Path.GetFileName(arg)) == "CUSTDISPLAY.TXT") //check if this is the output file
                    {
                        Console.WriteLine("Unable to Encrypt/Decrypt...");
                    }
                    else
                    {
                        FileName = arg;
                        Console.WriteLine("File : " + arg);
                    }
                }
                else //containing flags
                {
                    // Flags are matched case-insensitively, so "-d" also works.
                    if (Strings.UCase(arg) == "-D")
                    {
                        CryptMode = CryptEnum.Decrypt;
                        Console.WriteLine(arg);
                    }
                    else if (Strings.UCase(arg) == "-E")
                    {
                        CryptMode = CryptEnum.Encrypt;
                    }
                    else //This is a wrong argument
                    {
                        Console.WriteLine("Wrong Arguments: " + arg);
                    }
                }
            }

            if (FileName.Length > 0) //proceed with operations
            {
                //read values from file
                string sPath;

                // For a bare name like "data.txt" this is empty, so the output goes to the current
                // directory.
                sPath = System.IO.Path.GetDirectoryName(FileName);

                try
                {
                    if (System.IO.File.Exists(System.IO.Path.Combine(sPath, "CUSTDISPLAY.TXT")))
                    {
                        System.IO.File.Delete(System.IO.Path.Combine(sPath, "CUSTDISPLAY.TXT"));
                    }
                    // The file was just deleted, so opening it in append mode still starts a fresh
                    // file on each run.
                    fStream = new System.IO.StreamWriter(System.IO.Path.Combine(sPath, "CUSTDISPLAY.TXT"), true);
                    rStream = new System.IO.StreamReader(FileName);
                    sData1 = "";
                    Str = "";
                    while (sData1 != null)
                    {
                        sData1 = rStream.ReadLine();
                        // End of file ends the loop here. The while condition never sees null.
                        if (sData1 == null) break;
                        Console.WriteLine("Line: " + sData1);
                        //Do the Encrypt/Decrypt Here
                        if (CryptMode == CryptEnum.Encrypt)
                        {
                            Str = Encrypt(sData1);
                            // This returns the same string as the call above, because the key, IV
                            // and salt are fixed.
                            Console.WriteLine("Encrypt: " + Encrypt(sData1));
                        }
                        else
                        {
                            Str = Decrypt(sData1);
                            Console.WriteLine("Decrypt: " + Decrypt(sData1));
                        }
                        fStream.WriteLine(Str);
                    }
                    rStream.Close();
                    fStream.Close();
                }
                catch (Exception ex)
                {
                    // fStream is still null if the failure happened before the writer was opened.
                    fStream?.Close();
                    Console.WriteLine("Unable to Encrypt/Decrypt: " + ex.Message);
                    Environment.ExitCode = 1;
                }
            }
        }

        #region "Hashroutines"

        public enum HashMethod : int
        {
            MD5 = 0,
            SHA1 = 1,
            SHA384 = 2
        }

        /// <summary>
        /// Returns the hash in Base64: 24 characters for MD5 (16 bytes), 28 for SHA1 (20 bytes), 64
        /// for SHA384 (48 bytes).
        /// </summary>
        public static string GenerateHashDigest(string source, HashMethod algorithm = HashMethod.MD5)
        {
            System.Security.Cryptography.MD5 md5Digest = null;
            System.Security.Cryptography.SHA1 sha1Digest = null;
            System.Security.Cryptography.SHA384 sha384Digest = null;
            System.Security.Cryptography.HashAlgorithm hash = null;
            switch (algorithm)
            {
                case HashMethod.MD5:
                    md5Digest = new System.Security.Cryptography.MD5CryptoServiceProvider();
                    hash = md5Digest;
                    break;
                case HashMethod.SHA1:
                    sha1Digest = new System.Security.Cryptography.SHA1CryptoServiceProvider();
                    hash = sha1Digest;
                    break;
                case HashMethod.SHA384:
                    sha384Digest = new System.Security.Cryptography.SHA384Managed();
                    hash = sha384Digest;
                    break;
            }
            byte[] bytValue = System.Text.Encoding.UTF8.GetBytes(source);
            byte[] hashValue;
            hashValue = hash.ComputeHash(bytValue);
            return Convert.ToBase64String(hashValue);
        }

        #endregion

        public static string Encrypt(string plainText)
        {
            string Results;

            byte[] plainBytes;
            byte[] cipherBytes;

            string key = "<encryption-key>";
            string hashAlgorithm;
            string initVector;
            string saltValue;
            int passwordIterations;
            int keySize;
            byte[] initVectorBytes;
            byte[] saltValueBytes;

            initVector = "@1B2c3D4e5F6g7H8";
            keySize = 256;

            passwordIterations = 2;
            hashAlgorithm = "MD5";
            saltValue = "devteam";
            initVectorBytes = System.Text.Encoding.ASCII.GetBytes(initVector);
            saltValueBytes = System.Text.Encoding.ASCII.GetBytes(saltValue);

            plainBytes = System.Text.Encoding.UTF8.GetBytes(plainText);

            // Encrypt and Decrypt must use the same key, salt, hash name, iteration count, key
            // size and IV. Changing any of them in only one method means earlier output can no
            // longer be decrypted.
            System.Security.Cryptography.PasswordDeriveBytes password = new System.Security.Cryptography.PasswordDeriveBytes(key, saltValueBytes, hashAlgorithm, passwordIterations);
            byte[] keyBytes;
            // 256 / 8 = 32 bytes of key. The 16 ASCII characters of the IV give 16 bytes, which
            // matches Rijndael's default 128-bit block.
            keyBytes = password.GetBytes(keySize / 8);
            System.Security.Cryptography.RijndaelManaged rijndael = new System.Security.Cryptography.RijndaelManaged();
            rijndael.Mode = System.Security.Cryptography.CipherMode.CBC;
            System.Security.Cryptography.ICryptoTransform encryptor = rijndael.CreateEncryptor(keyBytes, initVectorBytes);

            System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
            System.Security.Cryptography.CryptoStream cryptoStream = new System.Security.Cryptography.CryptoStream(memoryStream, encryptor, System.Security.Cryptography.CryptoStreamMode.Write);
            cryptoStream.Write(plainBytes, 0, plainBytes.Length);
            // This writes the padded last block. Without it, a trailing partial block is missing.
            // With the default PKCS7 padding, a 5-byte line gives 16 cipher bytes (24 Base64
            // characters), and an empty line also gives 16.
            cryptoStream.FlushFinalBlock();
            cipherBytes = memoryStream.ToArray();
            memoryStream.Close();
            cryptoStream.Close();
            Results = Convert.ToBase64String(cipherBytes);
            return Results;
        }

        public static string Decrypt(string cipherText)
        {
            string Results = "";

            byte[] plainBytes;

            // Non-Base64 input throws FormatException here. Main catches it, keeps the lines
            // already written, stops at that line and sets exit code 1.
            byte[] cipherBytes = Convert.FromBase64String(cipherText);

            string key = "<encryption-key>";

            string hashAlgorithm;
            string initVector;
            string saltValue;
            int passwordIterations;
            int keySize;

            byte[] initVectorBytes;
            byte[] saltValueBytes;

            initVector = "@1B2c3D4e5F6g7H8";
            keySize = 256;

            passwordIterations = 2;
            hashAlgorithm = "MD5";
            saltValue = "devteam";
            initVectorBytes = System.Text.Encoding.ASCII.GetBytes(initVector);
            saltValueBytes = System.Text.Encoding.ASCII.GetBytes(saltValue);
            System.Security.Cryptography.PasswordDeriveBytes password = new System.Security.Cryptography.PasswordDeriveBytes(key, saltValueBytes, hashAlgorithm, passwordIterations);
            byte[] keyBytes;
            keyBytes = password.GetBytes(keySize / 8);
            System.Security.Cryptography.RijndaelManaged rijndael = new System.Security.Cryptography.RijndaelManaged();
            rijndael.Mode = System.Security.Cryptography.CipherMode.CBC;
            System.Security.Cryptography.ICryptoTransform decryptor = rijndael.CreateDecryptor(keyBytes, initVectorBytes);

            System.IO.MemoryStream memoryStream = new System.IO.MemoryStream(cipherBytes);
            System.Security.Cryptography.CryptoStream cryptoStream = new System.Security.Cryptography.CryptoStream(memoryStream, decryptor, System.Security.Cryptography.CryptoStreamMode.Read);
            // With CBC and padding, the plaintext is never longer than the ciphertext, so this
            // buffer is large enough.
            plainBytes = new byte[cipherBytes.Length];
            int decryptedByteCount = cryptoStream.Read(plainBytes, 0, plainBytes.Length);
            memoryStream.Close();
            cryptoStream.Close();
            // Only the bytes actually read are decoded, so the padding slack at the end of the
            // buffer does not become trailing characters.
            Results = System.Text.Encoding.UTF8.GetString(plainBytes, 0, decryptedByteCount);
            return Results;
        }

        public enum CryptEnum : int
        {
            Encrypt = 0,
            Decrypt = 1
        }
    }
}
