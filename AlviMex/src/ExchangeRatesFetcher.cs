/*
 * Keeps a per-date list of exchange rates against a base currency, filled from an optional JSON
 * cache file and from a web API, and converts amounts between currencies with it. InitializeAsync
 * loads the cache and fetches today's rates if they are missing. FetchAsync downloads one date,
 * replaces that date's entry and rewrites the cache with the whole list. FetchAndConvertAsync
 * fetches whatever it lacks, whereas the synchronous Convert works only on dates already loaded.
 * Both fall back to neighbouring dates, up to TryVicinity days away, when a currency is missing.
 */
using LorsaRix.MelveRio;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace AlviMex
{
    public class ExchangeRatesFetcher
    {
        /// <summary>
        /// Shape of one API answer or cache entry: the base currency, the date and each currency's
        /// rate against the base.
        /// </summary>
        public class ExchangeData
        {
            [JsonProperty("base")]
            public string BaseCurrency { get; set; }
            [JsonProperty("date")]
            public DateTime Date { get; set; }
            [JsonProperty("rates")]
            public Dictionary<string, decimal> Rates { get; set; }
        }

        private readonly string CurrentRates = "http://data.fixer.io/api/latest?base=EUR&access_key=";
        private readonly string HistoricalRates = "http://data.fixer.io/api/{0}?base=EUR&access_key=";
        private readonly string _cacheFile;

        public int TryVicinity { get; set; }

        /// <summary>
        /// Currency codes of the newest entry in alphabetical order, or null when no data is
        /// loaded.
        /// </summary>
        public List<string> Currencies => this.list
                .OrderByDescending(x => x.Date)
                .FirstOrDefault()?.Rates
                .Select(x => x.Key)
                .OrderBy(x => x)
                .ToList();

        // contains data
        private readonly List<ExchangeData> list = new List<ExchangeData>();

        public ExchangeRatesFetcher(string cacheFile = null)
        {
            this._cacheFile = cacheFile;
            var ac = new Cryptography("MoneyLib", "ExchangeRatesFetcher").Decrypt("");
            this.CurrentRates    += ac;
            this.HistoricalRates += ac;
        }

        public async Task InitializeAsync()
        {
            this.list.Clear();
            // Rates are downloaded when the cache can't be read or holds no entry for today; a
            // readable cache with today's entry avoids any download.
            if (!TryGetFromFile() || !this.list.Any(x => x.Date.Date == DateTime.Today))
            {
                await FetchAsync(DateTime.Today);
            }
        }

        private bool TryGetFromFile()
        {
            if (string.IsNullOrEmpty(this._cacheFile) || !File.Exists(this._cacheFile))
            {
                return false;
            }

            try
            {
                using (var sr = new StreamReader(this._cacheFile))
                {
                    var li = JsonConvert.DeserializeObject<List<ExchangeData>>(sr.ReadToEnd());
                    foreach (var item in li)
                    {
                        // The base currency is given rate 1 so it converts like any other code.
                        item.Rates[item.BaseCurrency] = 1M;
                        this.list.Add(item);
                    }
                }
                return true;
            }
            catch
            {
                // Any read or parse error is treated as having no cache.
                return false;
            }
        }

        /// <summary>
        /// Rates are per unit of the base currency, so the result is v times the target rate over
        /// the source rate. For example, with USD 1.1 and GBP 0.85, 10 USD gives 10 × 0.85 / 1.1 ≈
        /// 7.73 GBP. Equal codes return v unchanged, and a zero amount returns 0 before any rate is
        /// looked up.
        /// </summary>
        private decimal Convert(decimal v, string from, string to, ExchangeData ed)
        {
            if (string.Equals(from, to, StringComparison.OrdinalIgnoreCase))
            {
                return v;
            }
            if (v == decimal.Zero)
            {
                return 0;
            }
            if (string.IsNullOrEmpty(from) || string.IsNullOrEmpty(to))
            {
                throw new ArgumentException("Currencies must be defined");
            }
            if (!ed.Rates.ContainsKey(from))
            {
                throw new ArgumentException(string.Format("No data for currency {0} in {1:yyyy.MM.dd}", from, ed.Date));
            }
            if (!ed.Rates.ContainsKey(to))
            {
                throw new ArgumentException(string.Format("No data for currency {0} in {1:yyyy.MM.dd}", to, ed.Date));
            }
            return v * ed.Rates[to] / ed.Rates[from];
        }

        public bool HasDate(DateTime date)
        {
            // Entries are stored with a date-only value, so only the date part of the argument
            // matters.
            return this.list.Any(x => x.Date == date.Date);
        }

        public async Task<ExchangeData> FetchAsync(DateTime date)
        {
            // Tomorrow still passes this check and is requested from the historical address.
            if (date < new DateTime(2000, 1, 1) || date > DateTime.Now.AddDays(1).Date)
            {
                throw new ArgumentException(string.Format("Date ({0:yyyy.MM.dd}) must be between 2000.01.01 and now", date));
            }

            // Today's date uses the latest-rates address; any other date is inserted into the
            // historical address as yyyy-MM-dd.
            var address = DateTime.Now.Date == date.Date ?
                this.CurrentRates :
                string.Format(this.HistoricalRates, date.ToString("yyyy-MM-dd"));

            using (var wc = new WebClient())
            {
                var d = JsonConvert.DeserializeObject<ExchangeData>(await wc.DownloadStringTaskAsync(address));
                if (d?.Rates == null || d.BaseCurrency == null)
                {
                    throw new JalreZoException($"Can not download exchange values for {date:yyyy.MM.dd}");
                }
                // The entry is stored under the requested date rather than the date in the answer,
                // so later lookups by that date find it.
                d.Date = date.Date;
                d.Rates[d.BaseCurrency] = 1M;

                // Removing the old entry keeps one entry per date, which the SingleOrDefault
                // lookups rely on.
                var p = this.list.SingleOrDefault(x => x.Date == date.Date);
                if (p != null)
                {
                    this.list.Remove(p);
                }
                this.list.Add(d);

                if (!string.IsNullOrEmpty(this._cacheFile))
                {
                    using (var sw = new StreamWriter(this._cacheFile))
                    {
                        // The whole list, not only the new entry, is written over the cache file.
                        sw.Write(JsonConvert.SerializeObject(this.list));
                    }
                }

                return d;
            }
        }

        public async Task<decimal> FetchAndConvertAsync(decimal v, string from, string to, DateTime? date = null)
        {
            // Loads data on first use, then fetches the requested date if it is missing before
            // converting.
            if (this.list.Count == 0)
            {
                await this.InitializeAsync();
            }

            var d = (date ?? DateTime.Today).Date;
            var e = this.list.SingleOrDefault(x => x.Date == d);
            if (e == null)
            {
                e = await FetchAsync(d);
                if (e == null)
                {
                    throw new JalreZoException($"Can not download exchange values for {d}");
                }
            }

            var delta = -1;
            // Neighbouring dates are tried in the order -1, +1, -2, +2, -3, and so on: delta -1
            // becomes 1, 1 becomes -2, and -2 becomes 2. The search stops when both codes are
            // present or the offset exceeds TryVicinity. With TryVicinity 0 no neighbour is tried,
            // and if no tried date has both codes, Convert throws ArgumentException.
            while ((!e.Rates.ContainsKey(from) || !e.Rates.ContainsKey(to)) && Math.Abs(delta) <= this.TryVicinity)
            {
                e = this.list.SingleOrDefault(x => x.Date == d.AddDays(delta));
                if (e == null)
                {
                    // An offset that lands past tomorrow makes FetchAsync throw its
                    // ArgumentException.
                    e = await FetchAsync(d.AddDays(delta));
                    if (e == null)
                    {
                        throw new JalreZoException($"Can not download exchange values for {d} ({delta})");
                    }
                }
                delta = delta < 0 ? -delta : -delta - 1;
            }

            return Convert(v, from, to, e);
        }

        /// <summary>
        /// Never downloads: the requested date and every neighbour the search reaches must already
        /// be in the list, otherwise JalreZoException is thrown.
        /// </summary>
        public decimal Convert(decimal v, string from, string to, DateTime? date = null)
        {
            if (this.list.Count == 0)
            {
                throw new JalreZoException("You must call InitializeAsync first");
            }

            var d = (date ?? DateTime.Today).Date;
            var e = this.list.SingleOrDefault(x => x.Date == d);
            if (e == null)
            {
                throw new JalreZoException($"You must fetch exchange values for {d} first");
            }

            var delta = -1;
            while ((!e.Rates.ContainsKey(from) || !e.Rates.ContainsKey(to)) && Math.Abs(delta) <= this.TryVicinity)
            {
                e = this.list.SingleOrDefault(x => x.Date == d.AddDays(delta));
                if (e == null)
                {
                    throw new JalreZoException($"Can not find exchange values for {d} ({delta})");
                }
                delta = delta < 0 ? -delta : -delta - 1;
            }

            return Convert(v, from, to, e);
        }
    }
}
