/*
 * Exercises CloudOperations end to end against a cloud folder on disk. The constructor gives each
 * test its own folder. Each test builds a database with the sandbox helpers, uploads it or its
 * operation log, and reads it back. The checks cover backup upload, pruning, download and delete,
 * a backup without a password, and replaying a downloaded operation log into a second copy, where
 * the sync data recorded per descriptor keeps a log from being fetched twice.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AlviMex;
using LorsaRix.JalreZoCloudServices;
using LorsaRix.MelveRio;
using Xunit;

namespace BeldaZa.Tests.AlviMex
{
    /// <summary>CloudOperations over the cloud stand-in, each test in a fresh cloud folder.</summary>
    public class CloudOperationsTests : OperationsSandbox
    {
        static readonly Guid App = Guid.NewGuid();

        public CloudOperationsTests()
        {
            // xUnit builds a new instance for each test, so every test points the variable at a
            // fresh temp folder and starts with no uploaded files.
            Environment.SetEnvironmentVariable("CLOUD_STANDIN_DIR", ExtensionMethods.CreateTempDir());
            ClientInfoCollection<CloudType>.Add(new ClientInfo<CloudType> { Provider = CloudType.Google, AppName = "BeldaZa.Tests", ClientIdCt = "test-id", ClientSecretCt = "test-secret" });
        }

        [Fact]
        public async Task BackupsAreUploadedPrunedDownloadedAndDeleted()
        {
            var op = WithTransactions(Open());
            var cloud = new CloudOperations(CloudType.Google, op.DbGuid, App);
            Assert.Null(await cloud.TestConnectionAsync());
            // Balance traced: the three transactions leave Cash at 29.75, and the Salary of 1
            // added before the second upload makes it 30.75, which the latest backup must show.
            await cloud.UploadAsync(DbPath, "pw", 1);
            Thread.Sleep(1100); // names carry the time to the second
            Add(op, D3, "Salary", "INOUT", 0, "Cash", 1);
            await cloud.UploadAsync(DbPath, "pw", 1);

            var (file, descr, _) = await cloud.DownloadLatestFileAsync(CloudOperations.DbFilePattern, ExtensionMethods.CreateTempDir(), "pw");
            Assert.Equal(op.DbGuid.ToString("N"), descr);
            // The downloaded file is moved from no password to "pw", so it comes back unencrypted
            // and Open with the default password can then read it.
            op.ChangePassword(file, "", "pw");
            Assert.Equal(30.75m, Available(Open(file), "Cash"));

            // Two uploads with a last argument of 1 are expected to leave one backup, so deleting
            // by the pattern removes exactly one file.
            Assert.Equal(1, await cloud.DeleteFilesAsync(CloudOperations.DbFilePattern));
            Assert.Null((await cloud.DownloadLatestFileAsync(CloudOperations.DbFilePattern, ExtensionMethods.CreateTempDir(), "pw")).file);
        }

        [Fact]
        public async Task ABackupWithoutPasswordIsFoundAndDownloaded()
        {
            var op = Open(password: "");
            var cloud = new CloudOperations(CloudType.Google, op.DbGuid, App);
            await cloud.UploadAsync(DbPath, "", 0);
            var (file, _, _) = await cloud.DownloadLatestFileAsync(CloudOperations.DbFilePattern, ExtensionMethods.CreateTempDir(), "");
            Assert.True(IsPlain(file));
        }

        [Fact]
        public async Task AnUploadedOpLogIsSyncedIntoAnotherCopyOnce()
        {
            Open();
            var copy = Path.Combine(Dir, "copy", "BeldaZa8.db");
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(DbPath, copy);
            var a = WithTransactions(Open());
            await new CloudOperations(CloudType.Google, a.DbGuid, App).UploadAsync(a.OperationLog.Path, "pw", 0);
            a.OperationLog.ResetFile();

            // The copy shares the file's guid, so it syncs under a descriptor of its own.
            var b = Open(copy);
            var cloud = new CloudOperations(CloudType.Google, Guid.NewGuid(), App);
            // Passing b's sync data is what makes the final download return nothing, once
            // SetSyncData has recorded this descriptor and date.
            var files = await cloud.DownloadFilesAsync(CloudOperations.OpLogPattern, ExtensionMethods.CreateTempDir(), "pw", b.GetSyncData());
            foreach (var (f, descr, date) in files)
            {
                var (ok, errors) = b.ReplayOperationList(f);
                Assert.Empty(errors);
                b.SetSyncData(descr, date, ok, errors.Count);
            }
            Assert.Single(files);
            Assert.Equal(a.AccountCache.Select(x => (x.Name, x.Available)), b.AccountCache.Select(x => (x.Name, x.Available)));
            Assert.Equal(3, b.TransactionList(new TransactionFilter { UseDate = false }).Count);
            Assert.Empty(await cloud.DownloadFilesAsync(CloudOperations.OpLogPattern, ExtensionMethods.CreateTempDir(), "pw", b.GetSyncData()));
        }
    }
}
