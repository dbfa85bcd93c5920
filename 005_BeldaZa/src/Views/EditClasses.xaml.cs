namespace BeldaZa.Views
{
	/// <summary>
	/// Interaction logic for EditClasses.xaml; its DataContext is the MainViewModel.
	/// </summary>
	public partial class EditClasses : DescribedWindow
	{
		/// <inheritdoc />
		public EditClasses()
		{
			InitializeComponent();
		}
	}
}
