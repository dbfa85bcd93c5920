/*
 * Encrypts or decrypts one user-chosen file with a password. A file ending in .zem is copied to a
 * random temporary name beside it, and the copy is decrypted in place. Every zip entry in the copy
 * is then extracted into that folder. Any other file is zipped alone into "<name>.zem", and that
 * archive is encrypted in place. Both directions use a Cryptography object built from the password
 * and an IV string derived from the application GUID.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Windows;
using Microsoft.Win32;
using LorsaRix.MelveRio;
using LorsaRix.JalreZoWpfLib;

namespace BeldaZa.Dialogs
{
    public partial class FileEncryptor
    {
        private readonly string _iv;

        public FileEncryptor()
        {
            InitializeComponent();
            // Format "N" gives 32 hex digits without hyphens; a null AppGuid falls back to
            // Guid.Empty.
            _iv = (AppInfo.GetInstance().AppGuid ?? Guid.Empty).ToString("N");
        }

        private void Browse_OnClick(object sender, RoutedEventArgs e)
        {
            var fd = new OpenFileDialog {Filter = "Encrypted files (*.zem)|*.zem|All files|*.*"};
            if (fd.ShowDialog() == true)
                fileBox.Text = fd.FileName;
        }

        private void Process_OnClick(object sender, RoutedEventArgs e)
        {
            // Both inputs are checked before the wait indicator starts, so a rejected input never
            // shows it.
            if (string.IsNullOrEmpty(passwordBox.Password))
            {
                Alerts.Error("Invalid password");
                return;
            }

            if (string.IsNullOrEmpty(fileBox.Text) || !File.Exists(fileBox.Text))
            {
                Alerts.Error("Invalid file");
                return;
            }

            var wait = new Wait {Auto = true, CanBeCancelled = false, Owner = this};
            try
            {
                wait.Start();
                var fileToOpen = "";
                if (fileBox.Text.EndsWith(".zem", StringComparison.OrdinalIgnoreCase))
                {
                    // Decrypting a copy leaves the original .zem untouched; the finally block
                    // deletes the copy even when decryption or extraction throws.
                    var tmpFile = Path.Combine(Path.GetDirectoryName(fileBox.Text), Path.GetRandomFileName());
                    try
                    {
                        File.Copy(fileBox.Text, tmpFile);
                        new Cryptography(passwordBox.Password, _iv).DecryptFile(tmpFile);
                        using (var archive = ZipFile.OpenRead(tmpFile))
                        {
                            var targetDir = Path.GetFullPath(Path.GetDirectoryName(fileBox.Text));
                            // Trailing separators are trimmed and exactly one is appended, so a
                            // sibling folder such as C:\dataX cannot pass the prefix check for
                            // C:\data.
                            var targetPrefix = targetDir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) +
                                               Path.DirectorySeparatorChar;
                            foreach (var entry in archive.Entries)
                            {
                                // Each entry path is resolved to a full path before the check, so
                                // an entry named ../x.txt resolves above targetDir and aborts
                                // extraction. After the loop, fileToOpen holds the last entry's
                                // path, which the success message reports.
                                fileToOpen = Path.GetFullPath(Path.Combine(targetDir, entry.FullName));
                                if (!fileToOpen.StartsWith(targetPrefix, StringComparison.OrdinalIgnoreCase))
                                    throw new InvalidDataException("Archive entry '" + entry.FullName +
                                                                   "' is outside the target folder");
                                entry.ExtractToFile(fileToOpen);
                            }
                        }
                    }
                    finally
                    {
                        if (File.Exists(tmpFile))
                            File.Delete(tmpFile);
                    }
                }
                else
                {
                    // ZipArchiveMode.Create throws if "<name>.zem" already exists, and the catch
                    // below reports that as an error.
                    fileToOpen = fileBox.Text + ".zem";
                    using (var archive = ZipFile.Open(fileToOpen, ZipArchiveMode.Create))
                        archive.CreateEntryFromFile(fileBox.Text, Path.GetFileName(fileBox.Text));

                    // Encryption runs only after the using block has disposed the archive, so the
                    // zip is fully written first.
                    new Cryptography(passwordBox.Password, _iv).EncryptFile(fileToOpen);
                }

                wait.Stop();
                Alerts.Info("'" + fileToOpen + "' created", false);
            }
            catch (Exception ex)
            {
                // Any failure stops the indicator and shows the exception; files already extracted
                // or created stay on disk.
                wait.Stop();
                Alerts.Error(ex);
            }
        }
    }
}
