using System;
using System.Runtime.InteropServices;
using System.Security;

namespace SolneTra.Domain.Helpers
{
    /// <summary>
    /// Gives short-lived access to the characters of a SecureString; the copy is cleared on Dispose.
    /// Each character is one byte (Latin-1), so the bytes read back as the same characters.
    /// </summary>
    public sealed class SecureStringWrapper : IDisposable
    {
        private byte[] bytes;

        public SecureStringWrapper(SecureString secureString)
        {
            if (secureString == null)
                throw new ArgumentNullException(nameof(secureString));

            IntPtr pointer = Marshal.SecureStringToGlobalAllocUnicode(secureString);
            try
            {
                bytes = new byte[secureString.Length];
                for (int i = 0; i < bytes.Length; i++)
                {
                    bytes[i] = (byte)Marshal.ReadInt16(pointer, i * 2);
                }
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(pointer);
            }
        }

        public byte[] ToByteArray()
        {
            return bytes;
        }

        public override string ToString()
        {
            var chars = new char[bytes.Length];
            for (int i = 0; i < bytes.Length; i++)
            {
                chars[i] = (char)bytes[i];
            }
            return new string(chars);
        }

        public void Dispose()
        {
            if (bytes != null)
            {
                Array.Clear(bytes, 0, bytes.Length);
            }
        }
    }
}
