/*
 * Empty view model deriving from ViewModelBase, with no members of its own.
 */
namespace PathFinder3.Views
{
	class ApplicationViewModel : ViewModelBase
	{

		public ApplicationViewModel()
		{
		}
	}
}
