// Stand-in: Google's User Messaging Platform binding (Xamarin.Google.UserMesssagingPlatform), a consent
// service. With the debug geography set to the EEA consent is required and a form is available; Show ends
// with consent obtained. Elsewhere consent is not required and no form is available. Results come on the
// main thread.
using Android.App;
using Android.Content;
using Stubs;

namespace Xamarin.Google.UserMesssagingPlatform
{
    public class FormError : Java.Lang.Object
    {
        public FormError(string message) { Message = message; }
        public string Message { get; }
    }

    public class ConsentDebugSettings : Java.Lang.Object
    {
        public static class DebugGeography
        {
            public const int DebugGeographyDisabled = 0;
            public const int DebugGeographyEea = 1;
            public const int DebugGeographyNotEea = 2;
        }

        public int Geography { get; private set; }

        public class Builder
        {
            readonly ConsentDebugSettings settings = new ConsentDebugSettings();
            public Builder(Context context) { }
            public Builder SetDebugGeography(int geography) { settings.Geography = geography; return this; }
            /// <summary>
            /// Ignored, so the debug geography applies on any device; the real service applies it
            /// only to listed test devices.
            /// </summary>
            public Builder AddTestDeviceHashedId(string hashedId) => this;
            public ConsentDebugSettings Build() => settings;
        }
    }

    public class ConsentRequestParameters : Java.Lang.Object
    {
        public ConsentDebugSettings DebugSettings { get; private set; }

        public class Builder
        {
            readonly ConsentRequestParameters parameters = new ConsentRequestParameters();
            /// <summary>
            /// Ignored here.
            /// </summary>
            public Builder SetTagForUnderAgeOfConsent(bool underAge) => this;
            public Builder SetConsentDebugSettings(ConsentDebugSettings settings) { parameters.DebugSettings = settings; return this; }
            public ConsentRequestParameters Build() => parameters;
        }
    }

    public interface IConsentInformationOnConsentInfoUpdateSuccessListener
    {
        void OnConsentInfoUpdateSuccess();
    }

    public interface IConsentInformationOnConsentInfoUpdateFailureListener
    {
        void OnConsentInfoUpdateFailure(FormError error);
    }

    public interface IConsentFormOnConsentFormDismissedListener
    {
        void OnConsentFormDismissed(FormError error);
    }

    public interface IConsentInformation
    {
        int ConsentStatus { get; }
        bool IsConsentFormAvailable { get; }
        void Reset();
        void RequestConsentInfoUpdate(Activity activity, ConsentRequestParameters parameters,
                                      IConsentInformationOnConsentInfoUpdateSuccessListener onSuccess,
                                      IConsentInformationOnConsentInfoUpdateFailureListener onFailure);
    }

    public interface IConsentForm
    {
        void Show(Activity activity, IConsentFormOnConsentFormDismissedListener onDismissed);
    }

    public class UserMessagingPlatform
    {
        public const int StatusUnknown = 0, StatusNotRequired = 1, StatusRequired = 2, StatusObtained = 3;

        public interface IOnConsentFormLoadSuccessListener
        {
            void OnConsentFormLoadSuccess(IConsentForm form);
        }

        public interface IOnConsentFormLoadFailureListener
        {
            void OnConsentFormLoadFailure(FormError error);
        }

        static ConsentInformation information;

        public static IConsentInformation GetConsentInformation(Context context) => information ??= new ConsentInformation();

        public static void LoadConsentForm(Context context, IOnConsentFormLoadSuccessListener onSuccess, IOnConsentFormLoadFailureListener onFailure)
        {
            var available = information?.IsConsentFormAvailable == true;
            PhoneState.Post(() =>
            {
                if (available) onSuccess.OnConsentFormLoadSuccess(new ConsentForm());
                else onFailure.OnConsentFormLoadFailure(new FormError("No available form can be built."));
            });
        }

        internal static void Reset() => information = null;

        class ConsentInformation : IConsentInformation
        {
            public int ConsentStatus { get; set; } = StatusUnknown;
            public bool IsConsentFormAvailable { get; private set; }

            public void Reset()
            {
                ConsentStatus = StatusUnknown;
                IsConsentFormAvailable = false;
            }

            public void RequestConsentInfoUpdate(Activity activity, ConsentRequestParameters parameters,
                                                 IConsentInformationOnConsentInfoUpdateSuccessListener onSuccess,
                                                 IConsentInformationOnConsentInfoUpdateFailureListener onFailure)
            {
                // Without the EEA debug geography, consent is never required here; the real
                // service decides from the device's location.
                var inEea = parameters.DebugSettings?.Geography == ConsentDebugSettings.DebugGeography.DebugGeographyEea;
                if (!inEea) ConsentStatus = StatusNotRequired;
                else if (ConsentStatus != StatusObtained) ConsentStatus = StatusRequired;
                IsConsentFormAvailable = inEea;
                // The failure listener is never called here; the real service calls it when the
                // update fails.
                PhoneState.Post(onSuccess.OnConsentInfoUpdateSuccess);
            }
        }

        class ConsentForm : IConsentForm
        {
            /// <summary>The user answers the form: consent is obtained, then the form is dismissed.</summary>
            public void Show(Activity activity, IConsentFormOnConsentFormDismissedListener onDismissed)
            {
                PhoneState.Record("consent", "form shown; consent obtained");
                information.ConsentStatus = StatusObtained;
                PhoneState.Post(() => onDismissed.OnConsentFormDismissed(null));
            }
        }
    }
}
