/*
 * Event data that carries to its handlers the Android view that is to be shown full screen.
 */
using System;
using Android.Views;

namespace SharedAndroid.Renderers
{
    public class EnterFullScreenRequestedEventArgs : EventArgs
    {
        public EnterFullScreenRequestedEventArgs(View view)
        {
            View = view;
        }
        public View View { get; }
    }
}
