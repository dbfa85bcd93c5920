namespace BeldaZa.Views
{
	/// <summary>
	/// Interaction logic for AddTransaction.xaml; its DataContext is the MainViewModel.
	/// </summary>
	public partial class AddTransaction : DescribedWindow
	{
		/// <inheritdoc />
		public AddTransaction()
		{
			InitializeComponent();
			// Nothing here to print or export.
			CanBePrinted = false;
		}
	}
}
