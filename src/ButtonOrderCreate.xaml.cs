using System.CodeDom.Compiler;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace AdHocQ
{
	public sealed partial class ButtonOrderCreate : Button
	{
		/// <summary>
		/// Loads the button's XAML through the generated partial class, so this constructor must
		/// keep calling InitializeComponent.
		/// </summary>
		public ButtonOrderCreate()
		{
			this.InitializeComponent();
		}
	}
}
