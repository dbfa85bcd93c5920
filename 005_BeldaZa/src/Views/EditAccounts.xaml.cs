namespace BeldaZa.Views
{
	/// <summary>
	/// Interaction logic for EditAccounts.xaml; its DataContext is the MainViewModel.
	/// </summary>
	public partial class EditAccounts : DescribedWindow
	{
		/// <inheritdoc />
		public EditAccounts()
		{
			InitializeComponent();
		}
	}
}
