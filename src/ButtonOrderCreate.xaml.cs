/*
 * A WPF Button subclass whose look comes from its XAML markup.
 */
using System.Windows.Controls;

namespace AdHocQ
{
	public sealed partial class ButtonOrderCreate : Button
	{
		public ButtonOrderCreate()
		{
			this.InitializeComponent();
		}
	}
}
