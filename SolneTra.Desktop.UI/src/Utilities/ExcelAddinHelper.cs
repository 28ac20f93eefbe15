/*
 * Registers or removes an Excel VSTO add-in for the current user by writing under two HKCU Excel
 * keys. It also probes HKLM for Excel 15.0 or 16.0 install roots. The constructor opens the two
 * Excel keys once and holds them for the helper's life, and IsVatAddinInstalled reads the install
 * state from them live each time. Both public methods check that state before acting: install
 * writes the add-in entry under each open key and then a VSTO inclusion entry, and uninstall
 * deletes both. Dispose closes the held keys, so install and uninstall calls must come before it.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace SolneTra.Desktop.UI.Utilities
{
    public class ExcelAddinHelper : IDisposable
    {
        #region Constants

        private const string VatAddinId = "SolneTra.ExcelVATBridge";
        private const string AddinKeyName = "Addins";
        private const string KeyLocation32Bit = @"Software\Microsoft\Office\Excel";
        private const string KeyLocation64Bit = @"Software\Wow6432Node\Microsoft\Office\Excel";
        /// <summary>
        /// Parent of VSTO's inclusion list; an entry there holding the manifest Url and the
        /// publisher's public key lets the add-in load without the trust prompt.
        /// </summary>
        private const string InclusdionKey = @"Software\Microsoft\VSTO\Security\Inclusion";
        /// <summary>
        /// Fixed subkey name for this add-in's inclusion entry; uninstall deletes exactly this
        /// name, so it must match what install writes.
        /// </summary>
        private const string InclusdionSubKey = "f613e528-a318-459b-be6d-ecd973f37d16";
        /// <summary>
        /// {0} takes an Office version, e.g. "16.0" gives
        /// SOFTWARE\Microsoft\Office\16.0\Excel\InstallRoot.
        /// </summary>
        private const string KeyVersionLocation32Bit = @"SOFTWARE\Microsoft\Office\{0}\Excel\InstallRoot";
        private const string KeyVersionLocation64Bit = @"SOFTWARE\WOW6432Node\Microsoft\Office\{0}\Excel\InstallRoot";

        #endregion

        #region Private Variables

        private readonly RegistryKey excel32BitKey;
        private readonly RegistryKey excel64BitKey;
        /// <summary>
        /// True when any of the four InstallRoot keys probed in the constructor exists.
        /// </summary>
        private readonly bool isCorrectVersionInstalled;
        private bool disposed;

        #endregion

        #region Constructors

        public ExcelAddinHelper()
        {
            // Opened writable, as install may create the Addins key under them; either key may be
            // null, and a null key is skipped by every method below.
            excel32BitKey = Registry.CurrentUser.OpenSubKey(KeyLocation32Bit, true);
            excel64BitKey = Registry.CurrentUser.OpenSubKey(KeyLocation64Bit, true);

            // The four probes cover 15.0 and 16.0 under both install-root locations, so for
            // example a lone 16.0 key under the WOW6432Node path still gives true. Any exception
            // leaves the field at its default of false.
            try
            {
                var testKey = Registry.LocalMachine.OpenSubKey(string.Format(KeyVersionLocation32Bit, "15.0"));
                var testKey2 = Registry.LocalMachine.OpenSubKey(string.Format(KeyVersionLocation32Bit, "16.0"));
                var testKey3 = Registry.LocalMachine.OpenSubKey(string.Format(KeyVersionLocation64Bit, "15.0"));
                var testKey4 = Registry.LocalMachine.OpenSubKey(string.Format(KeyVersionLocation64Bit, "16.0"));

                isCorrectVersionInstalled = (testKey != null || testKey2 != null || testKey3 != null || testKey4 != null);
            }
            catch
            {
                //do nothing
            }
        }

        #endregion

        #region Public Properties

        public bool IsExcelInstalled => excel32BitKey != null || excel64BitKey != null;

        /// <summary>
        /// Re-evaluated on every read, so it reflects changes that Install or Uninstall made
        /// through this instance; true if the entry exists under either Excel key.
        /// </summary>
        public bool IsVatAddinInstalled => DoesdItemExist(excel32BitKey) || DoesdItemExist(excel64BitKey);

        public bool? IsCorrectVersionInstalled => isCorrectVersionInstalled;

        #endregion

        #region Public Methods

        /// <summary>
        /// Acts only when the entry is found under at least one Excel key. Exceptions from removing
        /// the Excel entries propagate, while failures on the inclusion entry are swallowed.
        /// </summary>
        public void UninstallVatAddin()
        {
            if (IsVatAddinInstalled)
            {
                if (excel32BitKey != null)
                {
                    RemoveSubKey(excel32BitKey);
                }

                if (excel64BitKey != null)
                {
                    RemoveSubKey(excel64BitKey);
                }

                // DeleteSubKeyTree throws when the subkey is absent, so a missing inclusion entry
                // lands in the empty catch instead of failing the uninstall.
                try
                {
                    using (var inclusdionKey = Registry.CurrentUser.OpenSubKey(InclusdionKey, true))
                    {
                        if (inclusdionKey != null)
                        {
                            inclusdionKey.DeleteSubKeyTree(InclusdionSubKey);
                            inclusdionKey.Close();
                        }
                    }
                }
                catch
                {
                    //do nothing
                }
            }
        }

        /// <summary>
        /// Acts only when the entry exists under neither key, so if it exists under one key the
        /// other is left untouched. The Excel entries are written first, then the inclusion entry,
        /// whose failures are swallowed.
        /// </summary>
        public void InstallVatAddin()
        {
            if (!IsVatAddinInstalled)
            {
                if (excel32BitKey != null)
                {
                    AddVAtAddinSection(excel32BitKey);
                }

                if (excel64BitKey != null)
                {
                    AddVAtAddinSection(excel64BitKey);
                }

                BypassExcelInstallMessage(VatAddinId);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Opens Addins\&lt;id&gt; read-only just to test that it exists; a null parent or a
        /// missing path both give false.
        /// </summary>
        private bool DoesdItemExist(RegistryKey parentkey)
        {
            if (parentkey != null)
            {
                using (var key = parentkey.OpenSubKey($@"{AddinKeyName}\{VatAddinId}"))
                {
                    if(key != null)
                    {
                        key.Close();
                        return true;
                    }
                }
            }

            return false;
        }

        private void RemoveSubKey(RegistryKey parentKey)
        {
            if (parentKey != null)
            {
                using (var addinKey = parentKey.OpenSubKey(AddinKeyName, true))
                {
                    addinKey.DeleteSubKeyTree(VatAddinId);
                    addinKey.Close();
                }
            }
        }

        private void AddVAtAddinSection(RegistryKey parentKey)
        {
            if (parentKey != null)
            {
                // Reuses the Addins key writable if present, otherwise creates it; CreateSubKey
                // then opens the add-in key if it already exists, so the four values are
                // overwritten.
                var addinKey = parentKey.OpenSubKey(AddinKeyName, true) ??
                               parentKey.CreateSubKey(AddinKeyName);

                using (var key = addinKey.CreateSubKey(VatAddinId))
                {
                    if (key != null)
                    {
                        key.SetValue("Description", "An Excel add-in that links the values on the active worksheet to a VAT period in MTD SolneTra");
                        key.SetValue("FriendlyName", "MTD SolneTra VAT Bridge");
                        key.SetValue("Manifest", GetPath(VatAddinId));
                        // As a DWORD, 3 is Office's LoadBehavior for an add-in that is loaded and
                        // loads at startup.
                        key.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
                        key.Close();
                    }
                }

                addinKey.Close();
                addinKey.Dispose();
            }
        }

        /// <summary>
        /// Writes the inclusion entry with the manifest URL, which lacks the |vstolocal suffix, and
        /// the embedded public key. It does nothing when the inclusion parent key does not already
        /// exist, and every error is swallowed, so install never reports a failure here.
        /// </summary>
        private void BypassExcelInstallMessage(string addingId)
        {
            try
            {
                using (var registryInclusionKey = Registry.CurrentUser.OpenSubKey(InclusdionKey, true))
                {
                    if (registryInclusionKey != null)
                    {
                        using (var key = registryInclusionKey.CreateSubKey(InclusdionSubKey, true))
                        {
                            if (key != null)
                            {
                                // CodeBase is a URI, so it is converted to a local path before
                                // taking its directory; the result is the folder holding the
                                // running assembly.
                                var resourcesPath = System.IO.Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
                                key.SetValue("Url", "file:///" + resourcesPath + "/" + addingId + ".vsto");
                                key.SetValue("PublicKey", "<RSAKeyValue><Modulus>rBFHUKldPGBfmeBlhrczXPFHwmy+GlUULp2tz2pkh5BHsLO5Ynk7n1S6sGyMSO4yu+BwF5YI+HlLyJ+hTK2s6E5W5kRI2292vD+/BhJDhR1MwIrgjmSCvkZIQRjNL0YuwPkdEz/xYV1BzbAyY8vJ5d85xdKCu0cwHt6RPX7PKkjcePevhe4nSXmYK7ACmYSCy6EGeu/Tey84IwUDU1mUHzEbJfO3Tuh9QZldgGGcOnSGljn9ZXXMLT0IrPzrOSBypbujgs+J5eK7ggx80PQuD+cDsIl5YlT0b9SEcnFEEPs8+AWNctgRWvRUK5GHzese4hOFmecgyTTCz9J/BXNimQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>");
                                key.Close();
                            }
                        }

                        registryInclusionKey.Close();
                    }
                }
            }
            catch
            {
                //do nothing
            }
        }

        private string GetPath(string addingId)
        {
            var resourcesPath = System.IO.Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
            return "file:///" + resourcesPath + "/" + addingId + ".vsto|vstolocal";
        }

        #endregion

        #region IDisposable Support

        public void Dispose()
        {
            if (!disposed)
            {
                Dispose(true);
                disposed = true;
            }

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Closes whichever of the two Excel keys were opened; the disposing argument does not
        /// change what is done.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (excel32BitKey != null)
            {
                excel32BitKey.Close();
                excel32BitKey.Dispose();
            }

            if (excel64BitKey != null)
            {
                excel64BitKey.Close();
                excel64BitKey.Dispose();
            }
        }

        #endregion
    }
}
