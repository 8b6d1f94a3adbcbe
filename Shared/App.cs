/*
 * Shared Xamarin.Forms application, which starts on MainPage.
 */
using Xamarin.Forms;

namespace Shared
{
    public class App : Application
    {
        public App()
        {
            MainPage = new MainPage();
        }
    }
}
