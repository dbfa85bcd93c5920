/*
 * Converts an amount between two currencies for a chosen day, using an ExchangeRatesFetcher backed
 * by a cache file. Initialize loads the currency list, fills any missing remembered currency with
 * the first or last entry, and then converts. Changing the day starts a download only when the
 * fetcher lacks that date and no download is running; the continuation converts and sets IsReady
 * back to true. Changing either currency or the amount converts again, and the chosen currencies
 * are written to settings but saved only in Cleanup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using LorsaRix.MelveRio;
using BeldaZa.Properties;
using AlviMex;
using MsgBox = LorsaRix.MelveRio.Alerts;

namespace BeldaZa.ViewModels
{
	class ExchangeRatesViewModel : ViewModelBase
	{
		readonly ExchangeRatesFetcher _exchangeRatesFetcher = new ExchangeRatesFetcher(App.ExchangeRatesCacheFile);
		/// <summary>
		/// Non-null while a download runs: StartFetching checks it to allow one fetch at a time,
		/// and OnFetchFinished clears it.
		/// </summary>
		Task<ExchangeRatesFetcher.ExchangeData> _fetchTask;

		public DateTime SelectedDay
		{
			get => Get(DateTime.Today);
			set
			{
				if (Set(value))
				{
					StartFetching(value);
				}
			}
		}

		public bool IsReady { get => Get(true); set => Set(value); }

		public List<string> CurrencyList => _exchangeRatesFetcher.Currencies;

		public string SelectedFromCurrency
		{
			get => Get(Settings.Default.ExchangeLastFromCurrency);
			set
			{
				if (Set(value))
				{
					Settings.Default.ExchangeLastFromCurrency = value;
					NotifyPropertyChanged(nameof(SelectedFromAccountDecimals));
					Convert();
				}
			}
		}

		public bool IsValidFromValue { get => Get<bool>(); set => Set(value); }

		public decimal FromValue
		{
			get => Get(100m);
			set
			{
				if (Set(value))
				{
					Convert();
				}
			}
		}

		/// <summary>
		/// Takes the decimals of the first cached account whose currency matches, ignoring case, or
		/// 2 when none matches; for example, a 'usd' account with 0 decimals gives 0 for 'USD'.
		/// </summary>
		public int SelectedFromAccountDecimals => App.Operations.AccountCache.FirstOrDefault(x => string.Equals(x.Currency, SelectedFromCurrency, StringComparison.OrdinalIgnoreCase))?.Decimals ?? 2;

		public string SelectedToCurrency
		{
			get => Get(Settings.Default.ExchangeLastToCurrency);
			set
			{
				if (Set(value))
				{
					Settings.Default.ExchangeLastToCurrency = value;
					NotifyPropertyChanged(nameof(SelectedToAccountDecimals));
					Convert();
				}
			}
		}

		public decimal ToValue { get => Get(0m); set => Set(value); }

		public int SelectedToAccountDecimals => App.Operations.AccountCache.FirstOrDefault(x => string.Equals(x.Currency, SelectedToCurrency, StringComparison.OrdinalIgnoreCase))?.Decimals ?? 2;

		public async Task Initialize()
		{
			try
			{
				await _exchangeRatesFetcher.InitializeAsync();
				NotifyPropertyChanged(nameof(CurrencyList));
			}
			catch (Exception xcp)
			{
				IsReady = false;
				MsgBox.Error(xcp);
			}

			// Only empty settings are filled, so currencies already stored in settings are kept;
			// with an empty list, FirstOrDefault and LastOrDefault yield null.
			if (string.IsNullOrEmpty(Settings.Default.ExchangeLastFromCurrency))
			{
				Settings.Default.ExchangeLastFromCurrency = CurrencyList.FirstOrDefault();
			}

			if (string.IsNullOrEmpty(Settings.Default.ExchangeLastToCurrency))
			{
				Settings.Default.ExchangeLastToCurrency = CurrencyList.LastOrDefault();
			}

			Convert();
		}

		public void Cleanup()
		{
			Settings.Default.Save();
		}

		public RelayCommand SwapCurrenciesCommand => Get(SwapCurrencies);

		void StartFetching(DateTime dt)
		{
			if (_fetchTask != null)
			{
				MsgBox.Warning("Rate download in progress");
				return;
			}

			// A date the fetcher already holds is converted at once, with no download.
			if (_exchangeRatesFetcher.HasDate(dt))
			{
				Convert();
				return;
			}

			IsReady = false;
			_fetchTask = _exchangeRatesFetcher.FetchAsync(dt);
			_fetchTask.ContinueWith(OnFetchFinished);
		}

		void OnFetchFinished(Task<ExchangeRatesFetcher.ExchangeData> xd)
		{
			// Only a download that succeeded converts; a failed one reports its error.
			if (xd.IsCompletedSuccessfully)
			{
				Convert();
			}
			else if (xd.Exception != null)
			{
				MsgBox.Error(xd.Exception);
			}

			IsReady = true;
			_fetchTask = null;
		}

		void Convert()
		{
			// Nothing is computed until both currencies are set and IsValidFromValue is true, so
			// ToValue keeps its last value meanwhile.
			if (string.IsNullOrEmpty(SelectedFromCurrency) || string.IsNullOrEmpty(SelectedToCurrency) || !IsValidFromValue)
			{
				return;
			}

			try
			{
				ToValue = _exchangeRatesFetcher.Convert(FromValue, SelectedFromCurrency, SelectedToCurrency, SelectedDay);
			}
			catch (Exception xcp)
			{
				MsgBox.Error(xcp);
			}
		}

		void SwapCurrencies()
		{
			string tmp = SelectedFromCurrency;
			// Each assignment runs Convert through its setter, so between the two the currencies
			// are equal: USD→EUR becomes EUR→EUR, then EUR→USD.
			SelectedFromCurrency = SelectedToCurrency;
			SelectedToCurrency = tmp;
		}
	}
}
