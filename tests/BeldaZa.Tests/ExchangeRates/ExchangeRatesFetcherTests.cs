/*
 * Tests ExchangeRatesFetcher against the rates server that RatesServerFixture starts, by pointing
 * WebRequest.DefaultWebProxy at the fixture's address in the constructor. Each test has its own
 * cache file path in the temp folder, deleted in Dispose, so cached rates never carry from one
 * test to another. The tests cover first fetch and caching, reading the cache with no service,
 * fetching a missing day, and refused dates.
 */
using AlviMex;
using LorsaRix.MelveRio;
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace BeldaZa.Tests.ExchangeRates
{
    /// <summary>ExchangeRatesFetcher through the rates stand-in, reached as the HTTP proxy (the fetcher's URL is left as it is).</summary>
    public sealed class ExchangeRatesFetcherTests : IClassFixture<RatesServerFixture>, IDisposable
    {
        private readonly RatesServerFixture _server;
        /// <summary>
        /// A fresh GUID in the name keeps each test's cache file separate.
        /// </summary>
        private readonly string _cache = Path.Combine(Path.GetTempPath(), "rates-" + Guid.NewGuid().ToString("N") + ".json");

        public ExchangeRatesFetcherTests(RatesServerFixture server)
        {
            this._server = server;
            // The default proxy is process-wide and set again for each test, and the first test
            // replaces it partway through.
            WebRequest.DefaultWebProxy = new WebProxy(server.ProxyUrl);
        }

        public void Dispose()
        {
            // File.Delete does nothing if the file was never written.
            File.Delete(this._cache);
        }

        [Fact]
        public async Task InitializeFetchesTodayAndCachesIt_ASecondFetcherReadsTheCacheWithoutTheService()
        {
            var f = new ExchangeRatesFetcher(this._cache);
            await f.InitializeAsync();
            Assert.Equal(new[] { "CHF", "EUR", "GBP", "HUF", "JPY", "RON", "USD" }, f.Currencies);
            Assert.True(File.Exists(this._cache));
            // Loads 2019-06-15 into the cache so the second fetcher can convert on that day.
            await f.FetchAsync(new DateTime(2019, 6, 15));

            // With the proxy moved to port 1 on loopback, g has to work from the cache file f
            // wrote.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:1");
            var g = new ExchangeRatesFetcher(this._cache);
            await g.InitializeAsync();
            Assert.Equal(f.Currencies, g.Currencies);
            // The conversion uses both currencies' rates: 100 GBP to USD is 100 × 1.1450 /
            // 0.89453, about 128.00.
            Assert.Equal(100M * 1.1450M / 0.89453M, g.Convert(100M, "GBP", "USD", new DateTime(2019, 6, 15)));
        }

        [Fact]
        public async Task FetchAndConvertFetchesAMissingDay_ConvertThenUsesIt()
        {
            var f = new ExchangeRatesFetcher(this._cache);
            Assert.False(f.HasDate(new DateTime(2011, 7, 4)));
            // no row for 2011-07-04: the stand-in answers with 2011-06-30
            Assert.Equal(100M * 0.90255M / 1.4453M, await f.FetchAndConvertAsync(100M, "USD", "GBP", new DateTime(2011, 7, 4)));
            Assert.True(f.HasDate(new DateTime(2011, 7, 4)));
            // The fetch stored every currency for that day, so CHF to HUF converts with no further
            // fetch: 1000 × 266.11 / 1.2071, about 220 454.
            Assert.Equal(1000M * 266.11M / 1.2071M, f.Convert(1000M, "CHF", "HUF", new DateTime(2011, 7, 4)));
        }

        [Fact]
        public async Task DatesOutsideTheRangeAndConvertBeforeAnyDataAreRefused()
        {
            var f = new ExchangeRatesFetcher(this._cache);
            // Convert with no date, before any data is loaded, throws JalreZoException.
            Assert.Throws<JalreZoException>(() => f.Convert(1M, "USD", "GBP"));
            // A date before 2000, or two days after today, is refused with ArgumentException.
            await Assert.ThrowsAsync<ArgumentException>(() => f.FetchAsync(new DateTime(1999, 12, 31)));
            await Assert.ThrowsAsync<ArgumentException>(() => f.FetchAsync(DateTime.Today.AddDays(2)));
        }
    }
}
