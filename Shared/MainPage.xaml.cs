/*
 * Code-behind of the main page; it only builds the controls declared in its XAML.
 */
using Xamarin.Forms;

namespace Shared
{
    public partial class MainPage : ContentPage
    {
        public MainPage()
        {
            InitializeComponent();
        }
    }
}
