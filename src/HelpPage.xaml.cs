/*
 * A help page whose content lives wholly in its XAML.
 */
using Microsoft.Phone.Controls;

namespace PrivateCamera
{
    public partial class HelpPage : PhoneApplicationPage
    {
        public HelpPage()
        {
            InitializeComponent();
        }
    }
}
