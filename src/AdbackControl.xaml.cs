/*
 * A user control whose code-behind only loads its XAML-defined content in the constructor and adds
 * no fields, handlers or behaviour of its own.
 */
namespace PrivateCamera
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;
    using System.Windows.Resources;
    using System.Windows.Threading;

    public partial class AdbackControl : UserControl
    {


        public AdbackControl()
        {
            // Required to initialize variables
            InitializeComponent();
        }




    }
}
