/*
 * Platform widget service that shared code calls to redraw home screen widgets, refresh their days
 * left, picture and colour, add a widget, and show toasts.
 */
using System.Threading.Tasks;

namespace Shared.Interfaces
{
    public interface IUpdateWidget
    {
        Task UpdateAllWidgetsAsync();
        bool WidgetIsInUse();
        void UpdateDaysLeft();
        void UpdateBackgroundPicture();
        void UpdateWidgetColor();
        void CheckForUpdate();
        void AddWidgetToHomeScreen(string usersWigetChoice);
        void CreateFormattedToast(string toastMessage);
    }
}
