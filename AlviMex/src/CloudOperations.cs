/*
 * Backs up local database files to a fixed cloud folder and brings copies back. UploadAsync copies
 * the file to a temp directory and strips any database password from the copy. It then zips it,
 * optionally encrypts it with the password and app GUID, and uploads it under a name that carries
 * this instance's descriptor and a timestamp. After that it prunes older backups. The download
 * methods list the folder, match names against DbFilePattern or OpLogPattern, decrypt ".zem" files
 * and extract entries into a target directory. Deleting by pattern touches only this descriptor's
 * files, DownloadFilesAsync only other descriptors', and DownloadLatestFileAsync either, as
 * chosen. Every method that creates a temp directory removes it through CleanUp.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using LorsaRix.JalreZoCloudServices;
using LorsaRix.MelveRio;

namespace AlviMex
{
    public class CloudOperations
    {
        /// <summary>
        /// Extension given to a zip after it has been encrypted. Downloads pick decryption by this
        /// suffix, compared case-insensitively.
        /// </summary>
        public const string ZipEncryptedByBeldaZa = ".zem";
        /// <summary>
        /// Group 1 is the descriptor and group 2 the 14-digit timestamp in timeFormat, which every
        /// lookup below parses. Uploads without a password end in ".zip", encrypted ones in ".zem".
        /// </summary>
        public const string DbFilePattern = @"BeldaZa8\-(\w+)\-(\d{14})\.db\.(?:zem|zip)$";
        /// <summary>
        /// Same groups as DbFilePattern, for operation-log uploads.
        /// </summary>
        public const string OpLogPattern = @"BeldaZa8\-(\w+)\-(\d{14})\.oplog\.(?:zem|zip)$";
        /// <summary>
        /// Every listing, upload and deletion works only on this single folder, without subfolders.
        /// </summary>
        private const string remoteDir = "/LorsaRix_BeldaZa/";
        private const string timeFormat = "yyyyMMddHHmmss";

        private readonly CloudServices service;
        /// <summary>
        /// The descriptor is embedded in every uploaded name and compared to group 1 of the
        /// patterns to tell this instance's files from others'.
        /// </summary>
        private readonly string dbDescr;
        private readonly string appGuid;

        public CloudOperations(CloudServices cloudService, Guid dscr, Guid guid)
        {
            service = cloudService;
            // The "N" format gives 32 hex digits without hyphens, so the value matches the \w+
            // group. Lowercasing lets the Ordinal comparisons below match names that were written
            // lowercase.
            dbDescr = dscr.ToString("N").ToLowerInvariant();
            appGuid = guid.ToString("N").ToLowerInvariant();
        }

        public CloudOperations(CloudType ct, Guid dscr, Guid guid) : this(BuildService(ct), dscr, guid)
        {
        }

        private static CloudServices BuildService(CloudType ct)
        {
            var ci = ClientInfoCollection<CloudType>.Get(ct);
            // Throws CodeException when no client info is registered for the cloud type, so an
            // instance never holds a null service.
            return ServiceBuilder.CreateInstance(ci ?? throw new CodeException($"Can not find client info for {ct}"), ServiceTypes.Files);
        }

        /// <summary>
        /// Returns null on success or the exception message on failure. As a side effect it creates
        /// the remote folder when it is missing.
        /// </summary>
        public async Task<string> TestConnectionAsync()
        {
            try
            {
                var remote = await service.GetFolderInfo(remoteDir);
                if (remote == null) await service.CreateFolder(remoteDir);
                return null;
            }
            catch (Exception xcp)
            {
                return xcp.Message;
            }
        }

        public async Task<CommonFileInfo> UploadAsync(string path, string password, int backupsToKeep)
        {
            var workDir = ExtensionMethods.CreateTempDir();
            var ext = Path.GetExtension(path);
            // Example: "BeldaZa8.db" uploaded at 2024-01-02 03:04:05 becomes
            // "BeldaZa8-<descr>-20240102030405.db".
            var newFileName = Path.GetFileNameWithoutExtension(path) + "-" + dbDescr + "-" + DateTime.Now.ToString(timeFormat) + ext;
            var workFilePath = Path.Combine(workDir, newFileName);
            // The zip gets the full file name plus ".zip", for example
            // "...-20240102030405.db.zip", which is the shape DbFilePattern expects.
            var zipFilePath = workFilePath + ".zip";
            var fileToUpload = zipFilePath;

            try
            {
                await Task.Run(() =>
                {
                    // Works on a copy, so the local database keeps its password and contents
                    // untouched.
                    File.Copy(path, workFilePath);

                    try
                    {
                        // Only ".db" files have their password removed, so the zipped database
                        // opens without it. Any encryption is applied to the zip afterwards.
                        if (!string.IsNullOrEmpty(password) && string.Equals(ext, ".db", StringComparison.OrdinalIgnoreCase))
                        {
                            DbFileOps.RemovePassword(workFilePath, password);
                        }
                    }
                    catch (NotImplementedException)
                    {
                    }

                    // The work directory is new, but a leftover zip would make
                    // ZipArchiveMode.Create fail.
                    if (File.Exists(zipFilePath)) File.Delete(zipFilePath);
                    using (var zip = ZipFile.Open(zipFilePath, ZipArchiveMode.Create))
                    {
                        zip.CreateEntryFromFile(workFilePath, newFileName);
                    }

                    // With a password, the zip is encrypted and renamed from ".db.zip" to
                    // ".db.zem". Without one, the plain ".zip" is uploaded.
                    if (!string.IsNullOrEmpty(password))
                    {
                        var crt = new Cryptography(password, appGuid);
                        crt.EncryptFile(zipFilePath);
                        fileToUpload = Path.ChangeExtension(zipFilePath, ZipEncryptedByBeldaZa);
                        File.Move(zipFilePath, fileToUpload);
                    }
                });
            }
            catch
            {
                // On any local failure the temp directory is removed before the exception is
                // rethrown. The same happens for the upload step below.
                CleanUp(workDir);
                throw;
            }

            CommonFileInfo fileInfo;
            try
            {
                // Re-checks the folder, since the upload target must exist before Upload is
                // called.
                var remote = await service.GetFolderInfo(remoteDir);
                if (remote == null) await service.CreateFolder(remoteDir);
                var remoteFile = remoteDir + Path.GetFileName(fileToUpload);
                await service.Upload(fileToUpload, remoteFile);
                fileInfo = await service.GetFileInfo(remoteFile);
            }
            catch
            {
                CleanUp(workDir);
                throw;
            }

            // Zero or a negative count keeps every backup. Pruning errors are only logged, so a
            // successful upload is still returned.
            if (backupsToKeep > 0)
            {
                try
                {
                    IEnumerable<ItemInfo> items = (await service.ListFolder(remoteDir));
                    // Filters by this descriptor and by the extension followed by a dot, so ".db"
                    // backups and ".oplog" backups are pruned separately. The timestamp has a
                    // fixed width, so descending name order is newest first. Example: with
                    // backupsToKeep 3 and five matching files, including the one just uploaded,
                    // the three newest stay and the two oldest are deleted.
                    items = items.Where(x => x.Path.Contains("-" + dbDescr + "-") && x.Path.Contains(ext + ".")).OrderByDescending(x => x.Path.ToLowerInvariant());
                    items = items.Skip(backupsToKeep);
                    foreach (var item in items)
                    {
                        await service.DeleteFile(item.Path);
                    }
                }
                catch (Exception xcp)
                {
                    Alerts.Debug(xcp);
                }
            }

            CleanUp(workDir);
            return fileInfo;
        }

        /// <summary>
        /// Deletes only files whose name matches the pattern and whose group 1 equals this
        /// descriptor. It returns how many deletions reported success, and 0 when the folder does
        /// not exist.
        /// </summary>
        public async Task<int> DeleteFilesAsync(string pattern)
        {
            var remote = await service.GetFolderInfo(remoteDir);
            if (remote == null) return 0;
            var regex = new Regex(pattern, RegexOptions.IgnoreCase);
            var count = 0;
            var items = await service.ListFolder(remoteDir);
            foreach (var item in items)
            {
                var match = regex.Match(item.Path);
                if (match.Success && string.Equals(match.Groups[1].Value, dbDescr, StringComparison.Ordinal))
                {
                    if (await service.DeleteFile(item.Path)) count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Matches the exact file name, ignoring case, whatever its descriptor. The count covers
        /// only deletions that reported success.
        /// </summary>
        public async Task<int> DeleteFileAsync(string filename)
        {
            var remote = await service.GetFolderInfo(remoteDir);
            if (remote == null) return 0;
            var count = 0;
            var items = await service.ListFolder(remoteDir);
            foreach (var item in items)
            {
                if (string.Equals(Path.GetFileName(item.Path), filename, StringComparison.OrdinalIgnoreCase))
                {
                    if (await service.DeleteFile(item.Path)) count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Downloads and extracts every matching backup made by other descriptors. Each entry is
        /// returned with its descriptor and the timestamp parsed from the name. newerThen maps a
        /// descriptor to the newest date already handled.
        /// </summary>
        public async Task<List<(string file, string descr, DateTime date)>> DownloadFilesAsync(string pattern,
            string dir, string password, Dictionary<string, DateTime> newerThen = null)
        {
            var files = new List<(string, string, DateTime)>();
            var remote = await service.GetFolderInfo(remoteDir);
            if (remote == null) return files;
            // Created only after the folder check, so the early return leaves nothing to clean up.
            var workDir = ExtensionMethods.CreateTempDir();

            var regex = new Regex(pattern, RegexOptions.IgnoreCase);

            try
            {
                var items = (await service.ListFolder(remoteDir));
                foreach (var item in items)
                {
                    var match = regex.Match(item.Path);
                    // we must ignore the set own updated by the app itself
                    if (!match.Success || string.Equals(match.Groups[1].Value, dbDescr, StringComparison.Ordinal))
                    {
                        continue;
                    }

                    // The 14 digits are parsed with the invariant culture in timeFormat, so
                    // "20240102030405" gives 2024-01-02 03:04:05.
                    var fileDate = DateTime.ParseExact(match.Groups[2].Value, timeFormat, CultureInfo.InvariantCulture);
                    // A file is skipped unless it is strictly newer. Example: with
                    // newerThen["abc"] = 2024-01-02 03:04:05, a file stamped 20240102030405 is
                    // skipped and one stamped 20240102030406 is downloaded.
                    if (newerThen != null && newerThen.ContainsKey(match.Groups[1].Value) &&
                        fileDate <= newerThen[match.Groups[1].Value])
                    {
                        continue;
                    }

                    var f = Path.Combine(workDir, Path.GetFileName(item.Path));
                    await service.Download(f, item.Path);
                    // Each Task.Run is awaited before the next item, so the shared files list is
                    // never written from two threads at once.
                    await Task.Run(() =>
                    {
                        var origF = f;
                        // After DecryptFile, the file is renamed to ".zip" so that ZipFile opens
                        // the decrypted archive.
                        if (f.EndsWith(ZipEncryptedByBeldaZa, StringComparison.OrdinalIgnoreCase))
                        {
                            var crt = new Cryptography(password, appGuid);
                            crt.DecryptFile(f);
                            f = Path.ChangeExtension(f, ".zip");
                            File.Move(origF, f);
                        }

                        using (var zip = ZipFile.OpenRead(f))
                        {
                            foreach (var entry in zip.Entries)
                            {
                                var cf = EntryTargetPath(dir, entry);
                                // ExtractToFile without an overwrite flag throws IOException when
                                // the target already exists in dir.
                                entry.ExtractToFile(cf);
                                files.Add((cf, match.Groups[1].Value, fileDate));
                            }
                        }
                    });
                }

                return files;
            }
            finally
            {
                CleanUp(workDir);
            }
        }

        /// <summary>
        /// Picks the newest matching file and returns its first archive entry. ownFile null accepts
        /// any descriptor, true only this one, and false only others. It returns (null, null,
        /// DateTime.MinValue) when the folder is missing, nothing matches or the archive is empty.
        /// </summary>
        public async Task<(string file, string descr, DateTime date)> DownloadLatestFileAsync(string pattern, string dir,
            string password, bool? ownFile = null)
        {
            var remote = await service.GetFolderInfo(remoteDir);
            if (remote == null) return (null, null, DateTime.MinValue);
            var workDir = ExtensionMethods.CreateTempDir();

            var regex = new Regex(pattern, RegexOptions.IgnoreCase);
            var candidates = new Dictionary<string, (DateTime, string)>();

            try
            {
                foreach (var item in await service.ListFolder(remoteDir))
                {
                    var match = regex.Match(item.Path);
                    if (match.Success && (!ownFile.HasValue || ownFile.Value ==
                                          string.Equals(match.Groups[1].Value, dbDescr, StringComparison.Ordinal)))
                    {
                        var fileDate = DateTime.ParseExact(match.Groups[2].Value, timeFormat,
                            CultureInfo.InvariantCulture);
                        candidates[item.Path] = (fileDate, match.Groups[1].Value);
                    }
                }

                // The tuple values compare by date first, then by descriptor. On an empty
                // dictionary FirstOrDefault yields a default pair whose Key is null, which the
                // next line turns into the empty result.
                var selected = candidates.OrderByDescending(x => x.Value).FirstOrDefault();
                if (string.IsNullOrEmpty(selected.Key)) return (null, null, DateTime.MinValue);

                var f = Path.Combine(workDir, Path.GetFileName(selected.Key));
                await service.Download(f, selected.Key);
                return await Task.Run(() =>
                {
                    var origF = f;
                    if (f.EndsWith(ZipEncryptedByBeldaZa, StringComparison.OrdinalIgnoreCase))
                    {
                        var crt = new Cryptography(password, appGuid);
                        crt.DecryptFile(f);
                        f = Path.ChangeExtension(f, ".zip");
                        File.Move(origF, f);
                    }

                    using (var zip = ZipFile.OpenRead(f))
                    {
                        foreach (var entry in zip.Entries)
                        {
                            var cf = EntryTargetPath(dir, entry);
                            entry.ExtractToFile(cf);
                            // Returns after the first entry, so any further entries in the archive
                            // are neither extracted nor returned.
                            return (cf, selected.Value.Item2, selected.Value.Item1);
                        }
                    }

                    return (null, null, DateTime.MinValue);
                });
            }
            finally
            {
                CleanUp(workDir);
            }
        }

        /// <summary>
        /// Combines dir with the entry's name and checks that the resolved path stays inside the
        /// resolved dir. An empty dir means the current directory. The trailing separator keeps a
        /// sibling such as "data2" from passing as "data". An entry like "../x.db" resolves
        /// outside, and InvalidDataException is thrown before anything is written.
        /// </summary>
        private static string EntryTargetPath(string dir, ZipArchiveEntry entry)
        {
            var cf = Path.Combine(dir, entry.FullName);
            var root = Path.GetFullPath(string.IsNullOrEmpty(dir) ? "." : dir);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                root += Path.DirectorySeparatorChar;
            if (!Path.GetFullPath(cf).StartsWith(root, StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException($"Archive entry {entry.FullName} is outside the target directory");
            return cf;
        }

        /// <summary>
        /// Deletes the work directory recursively. A failure is only reported through Alerts.Error,
        /// so it never hides the result or the exception already in flight.
        /// </summary>
        private static void CleanUp(string workDir)
        {
            try
            {
                Directory.Delete(workDir, true);
            }
            catch (Exception xcp)
            {
                Alerts.Error(xcp);
            }
        }
    }
}
