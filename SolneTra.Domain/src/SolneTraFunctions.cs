/*
 * Static helpers for data locations, string encryption, hashing, key generation, password rules, a
 * connectivity check, money parsing and restarting the app. GetDatabasePath builds on
 * GetDatabaseFolder and GetWorkingFolderPath, and may read a stored path through Decrypt. Encrypt
 * and Decrypt share the password that is loaded from the assembly GuidAttribute when the class is
 * first used. PasswordHash and HashString both end in SHA-256, through GenerateSaltedHash and
 * GetHash respectively.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using SolneTra.Domain.Helpers;
using SolneTra.Domain.Interfaces;

namespace SolneTra.Domain
{
    public static class SolneTraFunctions
    {
        /// <summary>
        /// Encrypt wraps plain text in these markers; Decrypt requires them and strips them,
        /// throwing ArgumentException if they are missing.
        /// </summary>
        private const string EncrtyptStart = "{";
        private const string EncrtyptEnd = "}";
        /// <summary>
        /// Set by GetPassword during type initialization and passed to every Encrypt and Decrypt
        /// call.
        /// </summary>
        private static string password = GetPassword();
        /// <summary>
        /// PasswordHash places this after the id text in the salt bytes.
        /// </summary>
        private static readonly string salt = "SALT_PLACEHOLDER";
        /// <summary>
        /// IsPasswordValid counts these characters as symbols.
        /// </summary>
        private static readonly string AllowableSymbol = "|/.[!,@#$%^&*?{}<>_~-£()]\\;:-+='\"";
        /// <summary>
        /// Its UTF-8 bytes form the TripleDES key in DecryptVSPString.
        /// </summary>
        private static readonly string VSPKey = "VSP_KEY_PLACEHOLDER_0000";

        /// <summary>
        /// Creates the vendor folder, then the application folder, under CommonApplicationData when
        /// either is missing. Each call may therefore write to disk, and the folder it returns
        /// exists.
        /// </summary>
        public static string GetWorkingFolderPath()
        {
            var commonAppDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Harbour Tools");

            if (!Directory.Exists(commonAppDataPath))
            {
                Directory.CreateDirectory(commonAppDataPath);
            }

            var workingFolder = Path.Combine(commonAppDataPath, "MTD SolneTra");

            if (!Directory.Exists(workingFolder))
            {
                Directory.CreateDirectory(workingFolder);
            }

            return workingFolder;
        }

        /// <summary>
        /// When friendlyDisplayName is set and the folder equals the working folder (exact,
        /// case-sensitive comparison), this returns a label rather than a path, so callers must not
        /// open that result. Otherwise RunInEvalMode picks the eval file name.
        /// </summary>
        public static string GetDatabasePath(bool friendlyDisplayName)
        {
            string dir = GetDatabaseFolder();

            if (friendlyDisplayName && dir == GetWorkingFolderPath())
            {
                return "[Default data location]";
            }

            if (RunInEvalMode())
            {
                return Path.Combine(dir, "solnetra_eval.dat");
            }

            return Path.Combine(dir, "solnetra.dat");
        }

        /// <summary>
        /// The DataPath setting wins when it is non-empty. Otherwise the first line of
        /// datalocation.dat is decrypted and used, and failing that the working folder. An
        /// ArgumentException from Decrypt is not caught here.
        /// </summary>
        public static string GetDatabaseFolder()
        {
            // Look for the data path in the app settings
            var dbFolder = ConfigurationManager.AppSettings["DataPath"];
            if (!string.IsNullOrEmpty(dbFolder)) return dbFolder;

            var dbPath = Path.Combine(GetWorkingFolderPath(), "datalocation.dat");
            if (File.Exists(dbPath))
            {
                using (TextReader tr = new StreamReader(dbPath))
                {
                    return Decrypt(tr.ReadLine());
                }
            }

            return GetWorkingFolderPath();
        }

        /// <summary>
        /// Encrypt("abc") passes "{abc}" to AesThenHmac with the shared password.
        /// </summary>
        public static string Encrypt(string value)
        {
            return AesThenHmac.SimpleEncryptWithPassword(EncrtyptStart + value + EncrtyptEnd, password);
        }

        /// <summary>
        /// Strips one marker from each end: "{abc}" gives Substring(1, 5 - 2), which is "abc", and
        /// "{}" gives an empty string.
        /// </summary>
        public static string Decrypt(string value)
        {
            var result = AesThenHmac.SimpleDecryptWithPassword(value, password);
            if (!result.StartsWith(EncrtyptStart) || !result.EndsWith(EncrtyptEnd))
                throw new ArgumentException("Failed to decrypt the passed in object to a valid string");

            return result.Substring(EncrtyptStart.Length, result.Length - (EncrtyptStart.Length + EncrtyptEnd.Length));

        }

        /// <summary>
        /// Maps each random non-zero byte, modulo 32, into an alphabet without I, O, 0 or 1. For
        /// example, byte 200 gives 200 % 32 = 8, which is 'J'. A maxSize of 0 gives an empty
        /// string.
        /// </summary>
        public static string GetUniqueKey(int maxSize = 8)
        {
            char[] chars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789".ToCharArray();

            Byte[] data = new byte[1];
            using (RNGCryptoServiceProvider crypto = new RNGCryptoServiceProvider())
            {
                crypto.GetNonZeroBytes(data);
                data = new byte[maxSize];
                crypto.GetNonZeroBytes(data);
            }

            var result = new StringBuilder(maxSize);

            foreach (Byte b in data)
            {
                result.Append(chars[b % (chars.Length)]);
            }
            return result.ToString();
        }

        /// <summary>
        /// Uppercase hex of the SHA-256 of the UTF-8 bytes, always 64 characters. A null input
        /// throws ArgumentNullException.
        /// </summary>
        public static string HashString(string inputString)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in GetHash(inputString))
                sb.Append(b.ToString("X2"));

            return sb.ToString();
        }

        /// <summary>
        /// Hashes the password bytes followed by the ASCII bytes of the id and the salt, so id 42
        /// adds "42" before the salt and the same password hashes differently for each id.
        /// </summary>
        public static byte[] PasswordHash(this SecureString value, int id)
        {
            using (SecureStringWrapper wrappedPassword = new SecureStringWrapper(value))
            {
                return GenerateSaltedHash(wrappedPassword.ToByteArray(), Encoding.ASCII.GetBytes(id + salt));
            }
        }

        /// <summary>
        /// Two nulls are equal and one null is not. The length check comes before the loop, so the
        /// loop never reads past array2.
        /// </summary>
        public static bool CompareByteArrays(this byte[] array1, byte[] array2)
        {
            if (array1 == null && array2 != null) return false;
            if (array1 != null && array2 == null) return false;

            if (array1 != null)
            {
                if (array1.Length != array2.Length) return false;

                for (int i = 0; i < array1.Length; i++)
                {
                    if (array1[i] != array2[i]) return false;
                }
            }

            return true;
        }

        /// <summary>
        /// With enforceStrongPassword false, every password passes. Otherwise it needs at least 8
        /// characters plus a lowercase letter, an uppercase letter, a digit and an AllowableSymbol:
        /// "Abcdef1!" passes, while "abcdef1!" fails.
        /// </summary>
        public static bool IsPasswordValid(SecureString password, bool enforceStrongPassword)
        {
            if (enforceStrongPassword)
            {
                if (password.Length < 8)
                    return false;

                using (SecureStringWrapper wrappedPassword = new SecureStringWrapper(password))
                {
                    bool hasLower = false;
                    bool hasUpper = false;
                    bool hasNumber = false;
                    bool hasSymbol = false;

                    foreach (char c in wrappedPassword.ToByteArray())
                    {
                        if (char.IsLower(Convert.ToChar(c))) hasLower = true;
                        if (char.IsUpper(Convert.ToChar(c))) hasUpper = true;
                        if (char.IsNumber(Convert.ToChar(c))) hasNumber = true;
                        if (AllowableSymbol.ToList().Contains(Convert.ToChar(c))) hasSymbol = true;
                    }

                    return hasLower && hasUpper && hasNumber && hasSymbol;
                }
            }

            return true;
        }

        /// <summary>
        /// Opens a stream to the ConnectivityProbeUrl setting, or to the built-in address when the
        /// setting is absent, and closes it unread. Any exception, such as a DNS failure or an HTTP
        /// error status, returns false.
        /// </summary>
        public static bool IsConnectedToInternet()
        {
            try
            {
                using (var client = new WebClient())
                {
                    using (client.OpenRead(ConfigurationManager.AppSettings["ConnectivityProbeUrl"] ?? "http://clients3.google.com/generate_204"))
                    {
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The new process starts before Environment.Exit because nothing after Exit runs.
        /// </summary>
        public static void RestartApplication()
        {
            System.Diagnostics.Process.Start(Assembly.GetEntryAssembly().Location);
            Environment.Exit(0);
        }

        /// <summary>
        /// Null, and "none", "n/a", "-" or empty after quotes are removed and the text is trimmed,
        /// all give 0. Parsing otherwise follows the current thread culture. decimal.MinValue
        /// signals a failure, so callers must test for it.
        /// </summary>
        public static decimal ConvertToMoneyAmount(string value)
        {
            if (value != null)
            {
                try
                {
                    var newVal = value.Replace("\"", string.Empty).Trim().ToLower();
                    if (newVal == "none" || newVal == "n/a" || newVal == "-" || string.IsNullOrEmpty(newVal))
                    {
                        return decimal.Zero;
                    }

                    const System.Globalization.NumberStyles currencyStyle = System.Globalization.NumberStyles.AllowLeadingSign |
                                                                  System.Globalization.NumberStyles.AllowParentheses |
                                                                  System.Globalization.NumberStyles.AllowDecimalPoint |
                                                                  System.Globalization.NumberStyles.AllowThousands |
                                                                  System.Globalization.NumberStyles.AllowCurrencySymbol;
                    var ci = System.Threading.Thread.CurrentThread.CurrentCulture;


                    decimal result;
                    // Under en-GB, "(1,234.50)" gives -1234.50 and "£12" gives 12, while "12abc"
                    // falls through to MinValue.
                    if (decimal.TryParse(newVal, currencyStyle, ci, out result))
                    {
                        return result;
                    }
                    return decimal.MinValue; //Not valid format
                }
                catch
                {
                    return decimal.MinValue; // Not valid format
                }
            }
            else
            {
                return decimal.Zero;
            }
        }

        /// <summary>
        /// Gives the magnitude: -25 and 25 both become 25.
        /// </summary>
        public static decimal SetVatNetDueAmount(decimal amount)
        {
            if (amount < 0)
                return Math.Abs(amount);

            return amount;
        }

        /// <summary>
        /// If the assembly has no GuidAttribute, [0] throws; because this runs from a static
        /// initializer, the first use of the class then fails with TypeInitializationException.
        /// </summary>
        static string GetPassword()
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            System.Runtime.InteropServices.GuidAttribute attribute =
                (System.Runtime.InteropServices.GuidAttribute)asm.GetCustomAttributes(typeof(System.Runtime.InteropServices.GuidAttribute), true)[0];

            return attribute.Value;
        }

        private static byte[] GetHash(string inputString)
        {
            HashAlgorithm algorithm = SHA256.Create();
            return algorithm.ComputeHash(Encoding.UTF8.GetBytes(inputString));
        }

        /// <summary>
        /// Copies plainText and then salt into one buffer: 3 text bytes and 4 salt bytes make 7
        /// bytes, with the salt at indexes 3 to 6.
        /// </summary>
        private static byte[] GenerateSaltedHash(byte[] plainText, byte[] salt)
        {
            HashAlgorithm algorithm = new SHA256Managed();

            byte[] plainTextWithSaltBytes =
              new byte[plainText.Length + salt.Length];

            for (int i = 0; i < plainText.Length; i++)
            {
                plainTextWithSaltBytes[i] = plainText[i];
            }
            for (int i = 0; i < salt.Length; i++)
            {
                plainTextWithSaltBytes[plainText.Length + i] = salt[i];
            }

            return algorithm.ComputeHash(plainTextWithSaltBytes);
        }

        /// <summary>
        /// Base64-decodes the value, decrypts it with TripleDES in ECB mode with PKCS7 padding, and
        /// reads the result as UTF-8. FormatException and CryptographicException are not caught
        /// here.
        /// </summary>
        public static string DecryptVSPString(string value)
        {
            byte[] arrBytes = Convert.FromBase64String(value);

            TripleDESCryptoServiceProvider cryptoServiceProvider = new TripleDESCryptoServiceProvider
            {
                Key = Encoding.UTF8.GetBytes(VSPKey),
                Mode = CipherMode.ECB,
                Padding = PaddingMode.PKCS7
            };

            ICryptoTransform cryptoTransform = cryptoServiceProvider.CreateDecryptor();
            byte[] result = cryptoTransform.TransformFinalBlock(arrBytes, 0, arrBytes.Length);
            cryptoServiceProvider.Clear();

            return Encoding.UTF8.GetString(result);
        }

        /// <summary>
        /// True when a file named eval.mode sits beside this library's CodeBase location; any error
        /// in resolving that location counts as false.
        /// </summary>
        public static bool RunInEvalMode()
        {
            // See if the eval file exists in the same path as this library
            try
            {
                string strExeFilePath = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
                return File.Exists(Path.Combine(strExeFilePath, "eval.mode"));
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Hashes the local month and year as "MM:yyyy" and keeps the first length characters, so
        /// every caller in the same month gets the same key. Hex digits all pass the filter,
        /// ToUpper changes nothing, and a length above 64 returns all 64 characters.
        /// </summary>
        public static string GetOverrideVerificationKey(int length = 8)
        {
            StringBuilder builder = new StringBuilder();
            int counter = 0;
            var hash = HashString($"{DateTime.Now.Month:00}:{DateTime.Now.Year:0000}");
            while (builder.Length < length && hash.Length > counter)
            {
                char c = hash[counter++];
                if (char.IsLetterOrDigit(c))
                    builder.Append(c);
            }

            return builder.ToString().ToUpper();
        }
    }
}
