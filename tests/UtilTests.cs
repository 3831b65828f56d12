/*
 * Checks the Util, DESEncrypt and EncryptPassWord helpers through round trips and fixed expected
 * outputs. String encryption is reversible only with the same 8-character key, password hashing
 * yields hyphenated hex, and file encryption must reject a wrong password or any altered byte.
 * Every file made by Temp is recorded and deleted when Dispose runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using com.rentalia.Utils;
using Xunit;

namespace Tests
{
    public class UtilTests : IDisposable
    {
        readonly List<string> files = new List<string>();

        public void Dispose()
        {
            files.ForEach(File.Delete);
        }

        [Fact]
        public void UrlEncodeEscapesReservedCharactersAndTakesNullAsEmpty()
        {
            // A space becomes %20 rather than +, and é is encoded as its UTF-8 bytes C3 A9 in
            // uppercase hex.
            Assert.Equal("a%20b%26c%2F%C3%A9", Util.UrlEncode("a b&c/\u00e9"));
            Assert.Equal(string.Empty, Util.UrlEncode(null));
        }

        [Fact]
        public void AppPathIsAnExistingFolder()
        {
            Assert.True(Directory.Exists(Util.AppPath));
        }

        [Fact]
        public void EncryptThenDecryptGivesTheTextBack()
        {
            string secret = Util.Encrypt("courier 5551234", "k3y-2024");
            Assert.NotEqual("courier 5551234", secret);
            Assert.Equal("courier 5551234", Util.Decrypt(secret, "k3y-2024"));
        }

        [Fact]
        public void DecryptWithAnotherKeyThrows()
        {
            string secret = Util.Encrypt("courier 5551234", "k3y-2024");
            // The wrong key has the same length as the right one, and it surfaces as an exception
            // rather than as garbled text.
            Assert.Throws<CryptographicException>(() => Util.Decrypt(secret, "other-ky"));
        }

        [Fact]
        public void DesEncryptStringGivesTheSameCipherAsEncrypt()
        {
            // This cipher holds a lone UTF-16 surrogate, which a Unicode string would lose.
            string cipher = new DESEncrypt().EncryptString("courier 5551234", "k3y-2024");
            Assert.Equal(Util.Encrypt("courier 5551234", "k3y-2024"), cipher);
            Assert.Equal("courier 5551234", Util.Decrypt(cipher, "k3y-2024"));
        }

        [Fact]
        public void CreateSaltAndEncryptPwdGiveASaltedSha1()
        {
            string salt = EncryptPassWord.CreateSalt();
            // The salt is Base64 of 8 bytes, and two calls give different values.
            Assert.Equal(8, Convert.FromBase64String(salt).Length);
            Assert.NotEqual(salt, EncryptPassWord.CreateSalt());
            string hash = EncryptPassWord.EncryptPwd("secret", salt);
            // The hash is 20 bytes, the SHA-1 size, written as uppercase hex pairs joined by
            // hyphens, 59 characters in all.
            Assert.Matches("^([0-9A-F]{2}-){19}[0-9A-F]{2}$", hash);
            Assert.NotEqual(hash, EncryptPassWord.EncryptPwd("secret", EncryptPassWord.CreateSalt()));
        }

        [Fact]
        public void EncryptPwdIgnoresSaltCaseAndSpacesAndPassesPasswordWithoutSalt()
        {
            // SHA1 of "abcsecret" in UTF-16LE
            Assert.Equal("A8-65-2D-2E-CC-25-82-1C-4A-2B-B1-B4-74-BD-28-CC-7C-A4-8B-8B", EncryptPassWord.EncryptPwd("secret", " AbC "));
            Assert.Equal("secret", EncryptPassWord.EncryptPwd("secret", ""));
            Assert.Equal("secret", EncryptPassWord.EncryptPwd("secret", null));
        }

        [Fact]
        public void EncryptFileThenDecryptFileGivesTheFileBack()
        {
            // Two full 128 KiB buffers and a remainder.
            byte[] data = new byte[2 * 128 * 1024 + 1000];
            // The fixed seed gives the same data on every run.
            new Random(7).NextBytes(data);
            // Temp(null) creates empty files to serve as output paths.
            string plain = Temp(data), encrypted = Temp(null), decrypted = Temp(null);
            Util.EncryptFile(plain, encrypted, "pass word");
            Assert.True(Util.DecryptFile(encrypted, decrypted, "pass word"));
            Assert.Equal(data, File.ReadAllBytes(decrypted));

            // Over a longer existing file, nothing of the old content may stay behind.
            string longer = Temp(new byte[data.Length * 2]);
            Util.EncryptFile(plain, longer, "pass word");
            // Equal lengths show the target is cut to the new content, not just written over from
            // the start.
            Assert.Equal(new FileInfo(encrypted).Length, new FileInfo(longer).Length);
            Assert.True(Util.DecryptFile(longer, decrypted, "pass word"));
        }

        [Fact]
        public void DecryptFileFailsForAWrongPasswordOrAChangedByte()
        {
            string plain = Temp(Encoding.ASCII.GetBytes("a courier's file, long enough for some blocks")), encrypted = Temp(null);
            Util.EncryptFile(plain, encrypted, "pass word");
            // A wrong password gives false rather than throwing.
            Assert.False(Util.DecryptFile(encrypted, Temp(null), "wrong"));

            byte[] changed = File.ReadAllBytes(encrypted);
            // Flipping a single bit of the encrypted file must also make decryption fail.
            changed[60] ^= 1;
            File.WriteAllBytes(encrypted, changed);
            Assert.False(Util.DecryptFile(encrypted, Temp(null), "pass word"));
        }

        string Temp(byte[] content)
        {
            // GetTempFileName already creates an empty file, so the path is recorded before
            // writing, and Dispose deletes it even if the write fails.
            string path = Path.GetTempFileName();
            files.Add(path);
            File.WriteAllBytes(path, content ?? new byte[0]);
            return path;
        }
    }
}
