/*
 * Provides static helpers for URL escaping, locating the executable's folder, DES string
 * encryption to Base64, salted SHA1 password hashing and password-based Rijndael file encryption.
 * EncryptFile writes a 16-byte IV and a 16-byte salt in plain form. It then writes an encrypted
 * body holding the content length, a marker tag, the content and a SHA-256 hash of that content.
 * DecryptFile reads these parts back in the same order and returns false if the tag, hash or
 * length does not match. DESEncrypt.EncryptString with its default encoding produces the same text
 * as Util.Encrypt, so Util.Decrypt can reverse either one.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Diagnostics;

namespace com.rentalia.Utils
{
    public class Util
    {
        /// <summary>
        /// Filled on the first read of AppPath and returned as is afterwards.
        /// </summary>
        static string appPath = null;
        /// <summary>
        /// Shared source for the random IV and salt that EncryptFile stores in each file's header.
        /// </summary>
        static RandomNumberGenerator rand = new RNGCryptoServiceProvider();

        /// <summary>
        /// Written just after the length inside the encrypted body; DecryptFile compares it right
        /// after decrypting, so a wrong password usually fails here before any content is written.
        /// </summary>
        private const ulong FC_TAG = 0xFC2ECAE78B39C9FF;
        /// <summary>
        /// Chunk size of 131072 bytes, used for both reading the input and splitting the stored
        /// length on decryption.
        /// </summary>
        private const int BUFFER_SIZE = 128 * 1024;


        /// <summary>
        ///URLEncoding编码
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string UrlEncode(string str)
        {
            // EscapeDataString throws on null, so null is mapped to an empty string instead.
            if (str == null)
            {
                return String.Empty;
            }
            // Percent-encodes everything outside the unreserved set, so a space becomes %20 rather
            // than +.
            return Uri.EscapeDataString(str);
        }


        public static string AppPath
        {
            get
            {
                if (appPath == null)
                {
                    // Full path of the running executable; GetDirectoryName drops the file name
                    // and keeps its folder.
                    string s = Process.GetCurrentProcess().MainModule.FileName;
                    appPath = Path.GetDirectoryName(s);
                }
                return appPath;
            }
        }

        /// <summary>
        /// Uses DES with its default CBC mode and PKCS7 padding; keystr must give exactly 8 ASCII
        /// bytes or CreateEncryptor throws. For example, "ab" is 4 UTF-16 bytes, padded to 8
        /// ciphertext bytes and returned as 12 Base64 characters.
        /// </summary>
        public static string Encrypt(string datastr,string keystr)
        {
            byte[] iv = System.Text.Encoding.ASCII.GetBytes("24201209");
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            byte[] key = System.Text.Encoding.ASCII.GetBytes(keystr);
            byte[] data = System.Text.Encoding.Unicode.GetBytes(datastr);
            MemoryStream ms = new MemoryStream();
            CryptoStream encStream = new CryptoStream(ms, des.CreateEncryptor(key, iv), CryptoStreamMode.Write);
            encStream.Write(data, 0, data.Length);
            // Writes the padded last block; without it the final block would never reach ms.
            encStream.FlushFinalBlock();
            return Convert.ToBase64String(ms.ToArray());
        }


        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="datastr"></param>
        /// <param name="keystr"></param>
        /// <returns></returns>
        public static string Decrypt(string datastr, string keystr) 
        {
            // Mirrors Encrypt with the same IV, key and UTF-16 rules. Invalid Base64 throws
            // FormatException, and a wrong key usually throws CryptographicException at
            // FlushFinalBlock when the padding check fails.
            byte[] iv = System.Text.Encoding.ASCII.GetBytes("24201209");
            byte[] data = Convert.FromBase64String(datastr);
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            byte[] key = System.Text.Encoding.ASCII.GetBytes(keystr);
            MemoryStream ms = new MemoryStream();
            CryptoStream decStream = new CryptoStream(ms, des.CreateDecryptor(key, iv), CryptoStreamMode.Write);
            decStream.Write(data, 0, data.Length);
            decStream.FlushFinalBlock();
            return System.Text.Encoding.Unicode.GetString(ms.ToArray());
        }



        /// <summary>
        /// Equal only if both lengths match and every byte matches; stops at the first difference.
        /// </summary>
        private static bool CheckByteArrays(byte[] b1, byte[] b2)
        {
            if (b1.Length == b2.Length)
            {
                for (int i = 0; i < b1.Length; i++)
                {
                    if (b1[i] != b2[i])
                        return false;
                }
                return true;
            }
            return false;
        }


        /// <summary>
        /// The same password and salt always derive the same 32-byte key, which is how DecryptFile
        /// rebuilds the key from the salt it stores. The default 128-bit block size matches the
        /// 16-byte IVs used by the callers.
        /// </summary>
        private static SymmetricAlgorithm CreateRijndael(string password, byte[] salt)
        {
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(password, salt, "SHA256", 1000);

            SymmetricAlgorithm sma = Rijndael.Create();
            sma.KeySize = 256;
            sma.Key = pdb.GetBytes(32);
            sma.Padding = PaddingMode.PKCS7;

            return sma;
        }

        private static byte[] GenerateRandomBytes(int count)
        {
            var result = new byte[count];
            rand.GetBytes(result);
            return result;
        }

        public static void EncryptFile(string inFile, string outFile, string password)
        {

            // get input file that we are readding from
            using (FileStream inFS = File.OpenRead(inFile))
            {

                // get output file that we are writing to
                using (FileStream outFS = File.Create(outFile))
                {

                    //get inFile size
                    long inFileSize = inFS.Length;
                    byte[] buffer = new byte[BUFFER_SIZE];
                    int readBytes = -1;

                    // Generate random IV and salt
                    byte[] IV = GenerateRandomBytes(16);
                    // A fresh salt and IV on every call mean the same file and password give
                    // different output each time.
                    byte[] salt = GenerateRandomBytes(16);

                    // get symmetric algorithm
                    SymmetricAlgorithm sma = CreateRijndael(password, salt);
                    // Must be set before CreateEncryptor, which captures the current key and IV.
                    sma.IV = IV;

                    // save IV and salt
                    outFS.Write(IV, 0, IV.Length);
                    // Stored unencrypted as the first 32 bytes, because DecryptFile needs them
                    // before it can build the key.
                    outFS.Write(salt, 0, salt.Length);

                    //get hash algorithm, chose SHA256
                    HashAlgorithm hashAlgorithm = SHA256.Create();

                    // init encrypt stream and hash stream
                    using (CryptoStream encStream = new CryptoStream(outFS, sma.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        // The hash is fed through a stream that discards its output; only the
                        // plaintext digest is kept.
                        using (CryptoStream hashStream = new CryptoStream(Stream.Null, hashAlgorithm, CryptoStreamMode.Write))
                        {
                            BinaryWriter ebr = new BinaryWriter(encStream);
                            // Writes 8 little-endian bytes for the length, then 8 bytes for the
                            // tag, forming the first 16 bytes of the encrypted body.
                            ebr.Write(inFileSize);
                            ebr.Write(FC_TAG);


                            // Example: a 300,000-byte file is read as 131072, 131072 and 37856
                            // bytes. The body is 16 + 300000 + 32 = 300048 bytes, which PKCS7 pads
                            // to 300064, so the output is 300096 bytes with the header.
                            while ((readBytes = inFS.Read(buffer, 0, buffer.Length)) != 0)
                            {

                                // encrypt data
                                encStream.Write(buffer, 0, readBytes);
                                // feed hash algorithm
                                hashStream.Write(buffer, 0, readBytes);
                            }
                            // stop feeding iHash
                            hashStream.Flush();
                            // Closing finishes the hash computation; hashAlgorithm.Hash is only
                            // available after that.
                            hashStream.Close();

                            // get hash value
                            byte[] hashValue = hashAlgorithm.Hash;

                            // write out hash value
                            encStream.Write(hashValue, 0, hashValue.Length);
                            encStream.Flush();
                            // Closing writes the final padded block and also closes outFS
                            // underneath.
                            encStream.Close();
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Returns true only when tag, hash and length all match. Any exception yields false, and
        /// outFile is created first, so a failure can leave it empty or partly written.
        /// </summary>
        public static bool DecryptFile(string inFile, string outFile, string password)
        {

            try
            {
                using (FileStream inFS = File.OpenRead(inFile))
                {

                    using (FileStream outFS = File.Create(outFile))
                    {
                        byte[] buffer = new byte[BUFFER_SIZE];
                        int readBytes = -1;
                        int writeBytes = 0;
                        byte[] IV = new byte[16];
                        // Reads the plain IV and salt that EncryptFile placed at the start.
                        inFS.Read(IV, 0, 16);

                        byte[] salt = new byte[16];
                        inFS.Read(salt, 0, 16);

                        SymmetricAlgorithm sma = CreateRijndael(password, salt);
                        sma.IV = IV;

                        long outFileSize = -1;

                        HashAlgorithm hashAlgorithm = SHA256.Create();
                        // Pulls ciphertext from inFS starting just after the 32-byte header.
                        using (CryptoStream encStream = new CryptoStream(inFS, sma.CreateDecryptor(), CryptoStreamMode.Read))
                        {
                            using (CryptoStream hashStream = new CryptoStream(Stream.Null, hashAlgorithm, CryptoStreamMode.Write))
                            {

                                BinaryReader ebr = new BinaryReader(encStream);
                                outFileSize = ebr.ReadInt64();
                                var tag = ebr.ReadUInt64();
                                if (tag != FC_TAG)
                                {
                                    return false;
                                }

                                // Splits the stored length into full chunks plus a remainder; for
                                // 300,000 bytes that is 2 reads and a slack of 37856.
                                long numReads = outFileSize / BUFFER_SIZE;

                                long slack = outFileSize % BUFFER_SIZE;


                                for (int i = 0; i < numReads; ++i)
                                {
                                    // Relies on each read returning the full chunk; writeBytes
                                    // counts what actually arrived for the length check later.
                                    readBytes = encStream.Read(buffer, 0, buffer.Length);
                                    outFS.Write(buffer, 0, readBytes);
                                    // feed hash algorithm
                                    hashStream.Write(buffer, 0, readBytes);
                                    writeBytes += readBytes;
                                }

                                if (slack > 0)
                                {
                                    // slack is below BUFFER_SIZE, so the cast to int cannot lose
                                    // value.
                                    readBytes = encStream.Read(buffer, 0, (int)slack);
                                    outFS.Write(buffer, 0, readBytes);
                                    // feed hash algorithm
                                    hashStream.Write(buffer, 0, readBytes);
                                    writeBytes += readBytes;
                                }

                                hashStream.Flush();
                                hashStream.Close();
                                outFS.Flush();
                                // Content is already flushed to disk here, before the hash is
                                // verified.
                                outFS.Close();

                                // get hash value
                                byte[] hashValue = hashAlgorithm.Hash;
                                // HashSize is in bits, so 256 becomes a 32-byte array.
                                byte[] fileHashValue = new byte[hashAlgorithm.HashSize / 8];

                                // read out hash value
                                readBytes = encStream.Read(fileHashValue, 0, fileHashValue.Length);
                                // The stored hash follows the content; a short read or any
                                // differing byte rejects the file.
                                if (fileHashValue.Length != readBytes || !CheckByteArrays(fileHashValue, hashValue))
                                {
                                    return false;
                                }
                            }
                        }

                        // Catches content that came up shorter than the length stored in the
                        // header.
                        if (writeBytes != outFileSize)
                        {
                            return false;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Missing files, header reads past the end and padding failures all end up here as
                // false.
                return false;
            }

            return true;
        }

    }



    /// <summary>
    /// Produces random salts and salted, irreversible password digests.
    /// </summary>
    public class EncryptPassWord
    {
        /// <summary>
        /// 生成一个8字节的随机密匙
        /// </summary>
        /// <returns></returns>
        public static string CreateSalt()
        {
            // 8 random bytes encode to 12 Base64 characters ending in "=".
            RNGCryptoServiceProvider rngp = new RNGCryptoServiceProvider();        
            byte[] SaltValue = new byte[8];     

            /// 填写密码密匙
            rngp.GetBytes(SaltValue);                              
            return Convert.ToBase64String(SaltValue);     
        }
        
        /// <summary>
        /// 密码加密过程 SHA1算法加密产生的字符串是不可逆的
        /// </summary>
        /// <param name="pwdString">要加密的密码</param>
        /// <param name="salt">使用的密匙</param>
        /// <returns></returns>
        public static string EncryptPwd(string pwdString, string salt)
        {
            //如果密匙为null或""直接返回密码
            if (salt == null || salt == "")     
            {
                // A null or empty salt leaves the password unhashed. Otherwise the lowercased,
                // trimmed salt is prefixed to the trimmed password, and the UTF-16 bytes are
                // hashed with SHA1. The result is returned as 20 hex pairs joined by hyphens, 59
                // characters in all.
                return pwdString;
            }
            //将要加密的字符串转化为字节
            byte[] EncStringBytes = Encoding.Unicode.GetBytes
                                    (salt.ToLower().Trim() + pwdString.Trim());
            //调用SHA1算法进行加密     
            return BitConverter.ToString((HashAlgorithm.Create("SHA1").ComputeHash(EncStringBytes)));   
        }
    }
    /// <summary>
    /// Instance-based DES string encryption whose key and text encoding can be changed between
    /// calls.
    /// </summary>
    public class DESEncrypt
    {
        /// <summary>
        /// Created once in the constructor and reused by every EncryptString call.
        /// </summary>
        private DES des = null;
        private string iv = "24201209";
        private string key = "24201209";
        /// <summary>
        /// UnicodeEncoding's default GetBytes gives UTF-16 little-endian bytes with no byte-order
        /// mark, the same bytes Util.Decrypt decodes.
        /// </summary>
        private Encoding encoding = new UnicodeEncoding();

        public DESEncrypt()
        {
            this.des = new DESCryptoServiceProvider();
        }

        /// <summary>
        /// 设置密钥
        /// </summary>
        public string EncryptKey { get { return key; } set { this.key = value; } }

        /// <summary>
        /// 设置编码方式
        /// </summary>
        public Encoding EncodingMode { get { return encoding; } set { this.encoding = value; } }


        /// <summary>
        /// 加密字符串
        /// </summary>
        /// <param name="str">要加密的字符串</param>
        /// <param name="key">密钥</param>
        /// <returns>加密后的字符串</returns>
        public string EncryptString(string str,string key)
        {
            // Stores the passed key on the instance, so EncryptKey keeps it after the call; it
            // must be 8 ASCII bytes.
            EncryptKey = key;
            byte[] bIV = System.Text.Encoding.ASCII.GetBytes(iv);
            byte[] bKey = System.Text.Encoding.ASCII.GetBytes(EncryptKey);
            byte[] bData = EncodingMode.GetBytes(str);
            byte[] result;
            ICryptoTransform desEncrypt = des.CreateEncryptor(bKey, bIV);
            MemoryStream memStream = new MemoryStream();
            CryptoStream cryptoStream = new CryptoStream(memStream, desEncrypt, CryptoStreamMode.Write);
            cryptoStream.Write(bData, 0, bData.Length);
            cryptoStream.FlushFinalBlock();
            // The bytes are copied out before the streams are closed.
            result = memStream.ToArray();
            cryptoStream.Close();
            memStream.Close();


            return Convert.ToBase64String(result);
        }

    }
}
