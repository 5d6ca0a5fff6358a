using System.Windows.Controls;

namespace Aleator.Controls
{
	/// <summary>
	/// The Composition tab: the movement that the Session plays.
	/// </summary>
	public partial class CompositionControl : UserControl
	{
		public CompositionControl()
		{
			InitializeComponent();
		}
	}
}
