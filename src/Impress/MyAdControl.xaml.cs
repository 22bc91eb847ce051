/*
 * A user control that loads its XAML content and then collapses itself, so it starts hidden and
 * takes no layout space.
 */
namespace Impress {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;

    public partial class MyAdControl : UserControl
    {
        public MyAdControl()
        {
            // Required to initialize variables
            InitializeComponent();
            this.Visibility = Visibility.Collapsed;
        }
    }
}
