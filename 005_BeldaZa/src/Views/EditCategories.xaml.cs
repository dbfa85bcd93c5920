namespace BeldaZa.Views
{
	/// <summary>
	/// Interaction logic for EditCategories.xaml; its DataContext is the MainViewModel.
	/// </summary>
	public partial class EditCategories : DescribedWindow
	{
		/// <inheritdoc />
		public EditCategories()
		{
			InitializeComponent();
		}
	}
}
