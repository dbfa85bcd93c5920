using System;
using System.Windows;
using BeldaZa.ViewModels;

namespace BeldaZa.Views
{
	/// <summary>
	/// Interaction logic for ExchangeRates.xaml
	/// </summary>
	public partial class ExchangeRates : DescribedWindow
	{
		/// <summary>
		/// Default c-tor
		/// </summary>
		public ExchangeRates()
		{
			InitializeComponent();

			CanBePrinted = false;
			CanBeResized = false;
			SingleInstance = false;
			InheritsDataContext = false;
			
			InitialHeight = 160;
			InitialWidth = 320;

			DateTimeEdit.MinDateTime = new DateTime(2000, 1, 1);
			// The latest selectable date is fixed when the window is built, so future dates are
			// refused.
			DateTimeEdit.MaxDateTime = DateTime.Now;
		}

		/// <summary>
		/// Initializes the view model
		/// </summary>
		private async void ExchangeRates_OnLoaded(object sender, RoutedEventArgs e)
		{
			// DataContext must already be an ExchangeRatesViewModel when the window loads, or this
			// cast throws.
			await ((ExchangeRatesViewModel) DataContext).Initialize();
		}

		/// <summary>
		/// Frees used resources
		/// </summary>
		private void ExchangeRates_OnUnloaded(object sender, RoutedEventArgs e)
		{
			((ExchangeRatesViewModel) DataContext).Cleanup();
		}
	}
}
