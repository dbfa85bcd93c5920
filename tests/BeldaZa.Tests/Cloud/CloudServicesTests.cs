/*
 * Integration tests that run the library's Google and Microsoft providers, made through
 * ServiceBuilder, with their storage in a temp folder named by CLOUD_STANDIN_DIR. The static
 * constructor sets that variable before any provider is built. Create registers client credentials
 * for a provider and asks ServiceBuilder for the matching CloudServices instance, so the tests
 * mostly work through the shared interface. Only the calendar test casts to MicrosoftServices.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LorsaRix.JalreZoCloudServices;
using Xunit;

namespace BeldaZa.Tests.Cloud
{
    /// <summary>
    /// The library's own providers, built by ServiceBuilder, over the local cloud stand-ins; each
    /// test run keeps its cloud in a fresh folder.
    /// </summary>
    public class CloudServicesTests
    {
        /// <summary>
        /// xUnit makes a new class instance for each test, so each test gets its own local folder
        /// for uploads and downloads.
        /// </summary>
        readonly string dir = Directory.CreateTempSubdirectory("cloudtest").FullName;

        static CloudServicesTests()
        {
            // Setting this in the static constructor means it is in place before any test creates
            // a provider.
            Environment.SetEnvironmentVariable("CLOUD_STANDIN_DIR", Directory.CreateTempSubdirectory("cloud-stand-in").FullName);
        }

        static CloudServices Create(CloudType provider)
        {
            // The credentials are registered on every call, then read back by provider through
            // Get.
            ClientInfoCollection<CloudType>.Add(new ClientInfo<CloudType> { Provider = provider, AppName = "BeldaZa.Tests", ClientIdCt = "test-id", ClientSecretCt = "test-secret" });
            return ServiceBuilder.CreateInstance(ClientInfoCollection<CloudType>.Get(provider));
        }

        [Theory]
        [InlineData(CloudType.Google)]
        [InlineData(CloudType.Microsoft)]
        public async Task FolderAndFileRoundTrip(CloudType provider)
        {
            CloudServices cs = Create(provider);
            // Folder names carry the provider, so the Google and Microsoft rows never share a
            // folder. The leading and trailing slashes go through the library's path rules.
            string folder = "/Backups" + provider + "/", local = Path.Combine(dir, "a.bin"), copy = Path.Combine(dir, "b.bin");
            // 3000 bytes of i*7 wrapped to a byte, so the download can be checked byte for byte.
            byte[] bytes = Enumerable.Range(0, 3000).Select(i => (byte)(i * 7)).ToArray();
            File.WriteAllBytes(local, bytes);

            // A folder reads as null before it is created and non-null after.
            Assert.Null(await cs.GetFolderInfo(folder));
            Assert.NotNull(await cs.CreateFolder(folder));
            Assert.NotNull(await cs.GetFolderInfo(folder));
            Assert.NotNull(await cs.Upload(local, folder + "a.bin"));
            Assert.Equal(new[] { "a.bin" }, (await cs.ListFolder(folder)).Select(x => Path.GetFileName(x.Path)));
            Assert.Equal(3000, (await cs.GetFileInfo(folder + "a.bin")).Size);
            // Download returns the number of bytes written, here 3000.
            Assert.Equal(3000, await cs.Download(copy, folder + "a.bin"));
            Assert.Equal(bytes, File.ReadAllBytes(copy));

            // Deleting returns true the first time and false once the file is gone. A file in a
            // folder that was never made reads as null rather than throwing.
            Assert.True(await cs.DeleteFile(folder + "a.bin"));
            Assert.Null(await cs.GetFileInfo(folder + "a.bin"));
            Assert.False(await cs.DeleteFile(folder + "a.bin"));
            Assert.Null(await cs.GetFileInfo("/Nowhere/a.bin"));
            Assert.Empty(await cs.ListFolder(folder));

            // 201 uploads into one folder, and ListFolder must count every one of them.
            foreach (int i in Enumerable.Range(0, 201))
                await cs.Upload(local, folder + i + ".bin");
            Assert.Equal(201, (await cs.ListFolder(folder)).Count);
        }

        [Fact]
        public async Task ContactAndEventReadBack()
        {
            CloudServices cs = Create(CloudType.Google), ms = Create(CloudType.Microsoft);
            // A fresh store starts with no contacts.
            Assert.Empty(await cs.GetContacts());
            var contact = new CommonContact { Fname = "Ann", Lname = "Lee", Email = "ann@example.com", Mobile = "0040700111222", City = "Cluj", ImportantDates = "birthday - 1990.11.24" };
            contact.OtherEmails.Add("lee@example.com");
            // Initials come from the first letters of the first and last names: "Ann" and "Lee"
            // give "AL". Other emails come back as a list separate from the main email.
            CommonContact read = await cs.GetContact((await cs.CreateContact(contact)).Id);
            Assert.Equal(("Ann", "Lee", "AL", "ann@example.com", "0040700111222", "Cluj"), (read.Fname, read.Lname, read.Initials, read.Email, read.Mobile, read.City));
            Assert.Equal(new[] { "lee@example.com" }, read.OtherEmails);
            Assert.Equal(contact.ImportantDates, read.ImportantDates);
            // The birthday line in ImportantDates survives the round trip on the Microsoft
            // provider too.
            Assert.Equal(contact.ImportantDates, (await ms.GetContact((await ms.CreateContact(contact)).Id)).ImportantDates);

            // A monthly rule with RecurrenceParam2 "1" and no RecurrenceParam1 must come back
            // unchanged, along with the alarm lead time of 30.
            var ev = new CommonEvent { Name = "Rent", StartDate = new DateTime(2025, 3, 1, 9, 0, 0), EndDate = new DateTime(2025, 3, 1, 10, 0, 0), AlarmLeadTime = 30,
                Frequency = new Frequency { Recurrence = RecurrenceType.Monthly, RecurrenceParam2 = "1" } };
            CommonEvent back = await cs.GetEvent("primary", (await cs.CreateEvent("primary", ev)).Id);
            Assert.Equal(("Rent", ev.StartDate, ev.EndDate, 30), (back.Name, back.StartDate, back.EndDate, back.AlarmLeadTime));
            Assert.Equal((RecurrenceType.Monthly, null, "1"), (back.Frequency.Recurrence, back.Frequency.RecurrenceParam1, back.Frequency.RecurrenceParam2));
            // An unknown event id gives null rather than throwing.
            Assert.Null(await cs.GetEvent("primary", "missing"));

            // An all-day event from March 1 to March 4 must come back with the same EndDate.
            var trip = new CommonEvent { Name = "Trip", AllDay = true, StartDate = new DateTime(2025, 3, 1), EndDate = new DateTime(2025, 3, 4) };
            Assert.Equal(trip.EndDate, (await cs.GetEvent("primary", (await cs.CreateEvent("primary", trip)).Id)).EndDate);
        }

        [Fact]
        public async Task MicrosoftCalendarsAreAddressedById()
        {
            // The calendar methods used here need the concrete MicrosoftServices type.
            var ms = (MicrosoftServices)Create(CloudType.Microsoft);
            CommonCalendar trips = await ms.CreateCalendar(new CommonCalendar { Name = "Trips" });
            Assert.Contains(await ms.GetCalendarList(), x => x.Id == trips.Id && x.Name == "Trips");
            Assert.Equal("Trips", (await ms.GetCalendar(trips.Id)).Name);

            // An event added straight through the Graph client, with no calendar named, lands in
            // the default calendar. The list gives that calendar as the one that is not Trips, and
            // Trips stays empty.
            await ms.Client.Me.Events.Request().AddAsync(new Microsoft.Graph.Event { Subject = "Rent" });
            string main = (await ms.GetCalendarList()).First(x => x.Id != trips.Id).Id;
            Assert.Contains(await ms.GetEvents(main), x => x.Name == "Rent");
            Assert.Empty(await ms.GetEvents(trips.Id));
        }
    }
}
