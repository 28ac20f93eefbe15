/*
 * Encrypts a string under a password and decrypts it back, returning null whenever the tag does
 * not match. Encryption derives two separate 32-byte keys from random 8-byte salts and encrypts
 * under a fresh IV. It then appends an HMAC-SHA256 tag over everything before it and
 * Base64-encodes the result. Decryption first checks the tag and only then derives the encryption
 * key and decrypts.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SolneTra.Domain.Helpers
{
    /// <summary>
    /// Authenticated encryption for the program's own data files: AES-256-CBC, then HMAC-SHA256 over
    /// the salts, IV and cipher text. Both keys are derived from the password (PBKDF2) with their own salts.
    /// Layout (Base64): cryptSalt | authSalt | IV | cipher text | tag.
    /// </summary>
    public static class AesThenHmac
    {
        private const int SaltLength = 8;
        private const int KeyLength = 32;
        private const int BlockLength = 16;
        private const int TagLength = 32;
        /// <summary>
        /// Both methods must use the same count, because any other value derives different keys and
        /// old data then fails the tag check.
        /// </summary>
        private const int Iterations = 10000;

        public static string SimpleEncryptWithPassword(string secretMessage, string password)
        {
            if (string.IsNullOrEmpty(secretMessage))
                throw new ArgumentException("Secret message required", nameof(secretMessage));

            // Passing a salt size makes each instance generate its own random salt, so the two
            // keys differ and each call's output is different.
            using (var cryptKey = new Rfc2898DeriveBytes(password, SaltLength, Iterations))
            using (var authKey = new Rfc2898DeriveBytes(password, SaltLength, Iterations))
            using (var aes = Aes.Create())
            {
                aes.Key = cryptKey.GetBytes(KeyLength);
                aes.GenerateIV();

                using (var stream = new MemoryStream())
                {
                    stream.Write(cryptKey.Salt, 0, SaltLength);
                    stream.Write(authKey.Salt, 0, SaltLength);
                    stream.Write(aes.IV, 0, BlockLength);
                    using (var encryptor = aes.CreateEncryptor())
                    {
                        var plain = Encoding.UTF8.GetBytes(secretMessage);
                        // Aes pads with PKCS7 by default, so a 5-byte message gives 16 cipher
                        // bytes and an 80-byte total: 32 header bytes, 16 cipher bytes and a
                        // 32-byte tag.
                        var cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                        stream.Write(cipher, 0, cipher.Length);
                    }

                    // Everything written so far, so the tag also covers both salts and the IV.
                    var body = stream.ToArray();
                    using (var hmac = new HMACSHA256(authKey.GetBytes(KeyLength)))
                    {
                        var tag = hmac.ComputeHash(body);
                        stream.Write(tag, 0, tag.Length);
                    }
                    return Convert.ToBase64String(stream.ToArray());
                }
            }
        }

        /// <summary>
        /// Returns null when the message was not made with this password or was altered.
        /// </summary>
        public static string SimpleDecryptWithPassword(string encryptedMessage, string password)
        {
            if (string.IsNullOrWhiteSpace(encryptedMessage))
                throw new ArgumentException("Encrypted message required", nameof(encryptedMessage));

            // Text that is not valid Base64 throws a FormatException here rather than returning
            // null.
            var data = Convert.FromBase64String(encryptedMessage);
            // The header is 8 + 8 + 16 = 32 bytes, so anything under 80 bytes cannot hold even one
            // cipher block plus a tag.
            int headerLength = SaltLength * 2 + BlockLength;
            if (data.Length < headerLength + BlockLength + TagLength)
                return null;

            var cryptSalt = new byte[SaltLength];
            var authSalt = new byte[SaltLength];
            Array.Copy(data, 0, cryptSalt, 0, SaltLength);
            Array.Copy(data, SaltLength, authSalt, 0, SaltLength);

            using (var authKey = new Rfc2898DeriveBytes(password, authSalt, Iterations))
            using (var hmac = new HMACSHA256(authKey.GetBytes(KeyLength)))
            {
                var tag = hmac.ComputeHash(data, 0, data.Length - TagLength);
                int difference = 0;
                // Every byte is compared without an early exit, so the loop takes the same time
                // wherever a mismatch lies.
                for (int i = 0; i < TagLength; i++)
                {
                    difference |= tag[i] ^ data[data.Length - TagLength + i];
                }
                if (difference != 0)
                    return null;
            }

            using (var cryptKey = new Rfc2898DeriveBytes(password, cryptSalt, Iterations))
            using (var aes = Aes.Create())
            {
                aes.Key = cryptKey.GetBytes(KeyLength);
                var iv = new byte[BlockLength];
                Array.Copy(data, SaltLength * 2, iv, 0, BlockLength);
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                {
                    // The cipher text starts at offset 32 and runs to 32 bytes before the end.
                    var plain = decryptor.TransformFinalBlock(data, headerLength, data.Length - headerLength - TagLength);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }
    }
}
