/*
 * Runs the User Messaging Platform consent flow on Android and shows the advertising consent form
 * when the platform reports that consent is required. GetUserConsentForAds builds the request
 * parameters, adding an EEA debug geography in debug mode, and asks for a consent info update. On
 * success it loads the form. The load callback stores the form and the consent information in two
 * fields, then calls DisplayAdvertisingConsentFormIfNecessary, which checks both fields and the
 * status before calling DisplayAdvertisingConsentForm. That method shows the form and restarts the
 * whole flow if the form is dismissed while consent is still required. The nested classes wrap C#
 * delegates as Java listener objects, so each platform callback just invokes its stored action.
 */
using System;
using Android.Content;
using Shared.Models;
using Shared.Services;
using Shared;
using Xamarin.Google.UserMesssagingPlatform;
using Application = Android.App.Application;
using Activity = Android.App.Activity;
using Android.App;
using Microsoft.AppCenter.Analytics;
using Exception = System.Exception;

namespace SharedAndroid.Services
{
    public class ConsentService
    {
        // Value of IConsentInformation.ConsentStatus when consent is required.
        private const int ConsentStatusRequired = 2;

        // Member variables holding objects used for the Google User Messaging Platform consent form.
        IConsentForm googleUMPConsentForm;
        /// <summary>
        /// Both fields are written together, and only in the form load success callback. They are
        /// read by the two display methods, which only log an error while either is null. A later
        /// successful load overwrites both.
        /// </summary>
        IConsentInformation googleUMPConsentInformation;

        /* This method is based on this doc:
           https://developers.google.com/admob/android/privacy/gdpr
        */
        public void GetUserConsentForAds(Android.Content.Context context)
        {
            LoggerService.LogMessage("ConsentServiceDEBUG", "DEBUG: MainActivity.OnCreate: Starting consent management flow, via UserMessagingPlatform.", null);

            try
            {
                // Set by one of the two branches below. Both branches mark the user as not under
                // the age of consent; only the debug branch attaches debug settings.
                ConsentRequestParameters consentRequestParameters = null;

                if (AppSettings.ConsentServiceDebugMode)
                {
                    // The debug geography applies only to devices listed as test devices, so the
                    // hashed id added here must match the device under test for the EEA form to
                    // appear.
                    ConsentDebugSettings debugSettings = new ConsentDebugSettings
                        .Builder(context)
                                        .SetDebugGeography(ConsentDebugSettings.DebugGeography.DebugGeographyEea)
                                        .AddTestDeviceHashedId("TEST_DEVICE_HASHED_ID")
                                        .Build();

                    consentRequestParameters = new ConsentRequestParameters
                        .Builder().SetTagForUnderAgeOfConsent(false)
                                  .SetConsentDebugSettings(debugSettings)
                                  .Build();
                }
                else
                {
                    consentRequestParameters = new ConsentRequestParameters
                        .Builder().SetTagForUnderAgeOfConsent(false)
                                  .Build();
                }

                // This instance is captured by the callbacks below and is later stored in
                // googleUMPConsentInformation, so the display methods read the same object the
                // update refreshed.
                IConsentInformation consentInformation = UserMessagingPlatform.GetConsentInformation(context);

                // Reset clears any stored consent so the form can be shown again. It runs only
                // when both debug flags are on, and before the update request, so the update
                // starts from an empty state.
                if (AppSettings.ConsentServiceDebugMode && AppSettings.ResetConcentForConsentService)
                {
                    consentInformation.Reset();
                }

                // The context is cast to Activity here and again in Show, so callers must pass an
                // Activity. Any other Context throws InvalidCastException, which the catch below
                // logs. The request is asynchronous: this method returns before either listener
                // runs.
                consentInformation.RequestConsentInfoUpdate((Activity)context,
                                                            consentRequestParameters,
                                                            new GoogleUMPConsentUpdateSuccessListener(() => 
                                                            {
                                                                // Form availability is known only after the update
                                                                // succeeds, which is why this check sits inside the
                                                                // success callback rather than before the request.
                                                                if (consentInformation.IsConsentFormAvailable)
                                                                {
                                                                    // This chained call loads the consent form. It specifies a success listener
                                                                    // and a failure listener; the success listener calls
                                                                    // DisplayAdvertisingConsentFormIfNecessary, which displays the consent form
                                                                    // if it is required.
                                                                    UserMessagingPlatform.LoadConsentForm(context, 
                                                                                                          new GoogleUMPFormLoadSuccessListener(f =>
                                                                                                          {
                                                                                                              // Both fields must be set before the display call,
                                                                                                              // because DisplayAdvertisingConsentFormIfNecessary
                                                                                                              // reads them and only logs an error if either is
                                                                                                              // null.
                                                                                                              googleUMPConsentForm = f;
                                                                                                              googleUMPConsentInformation = consentInformation;

                                                                                                              LoggerService.LogMessage("ConsentServiceDEBUG", "DEBUG: MainActivity.OnCreate: Consent management flow: LoadConsentForm has " +
                                                                                                                                       "loaded a form, which will be shown if necessary, once the ViewModel is ready.", null);

                                                                                                              DisplayAdvertisingConsentFormIfNecessary(context);
                                                                                                          }),
                                                                                                          new GoogleUMPFormLoadFailureListener(e =>
                                                                                                          {
                                                                                                              // A load failure leaves both fields unchanged, so
                                                                                                              // this run shows no form and nothing retries the
                                                                                                              // load.
                                                                                                              LoggerService.LogMessage("ConsentServiceERROR", "ERROR: MainActivity.OnCreate: Consent management flow: failed " +
                                                                                                                                       "in LoadConsentForm with error " + e.Message, null);
                                                                                                          }));
                                                                }
                                                                else
                                                                {
                                                                    // Without a form, neither display method is reached
                                                                    // on this path.
                                                                    LoggerService.LogMessage("ConsentServiceDEBUG", "DEBUG: MainActivity.OnCreate: Consent management flow: RequestConsentInfoUpdate " +
                                                                                             "succeeded but no consent form was available.", null);
                                                                }
                                                            }),
                                                            new GoogleUMPConsentUpdateFailureListener(e =>
                                                            {
                                                                // An update failure ends the flow before any form is
                                                                // loaded; no retry is scheduled.
                                                                LoggerService.LogMessage("ConsentServiceERROR", "ERROR: MainActivity.OnCreate: Consent management flow: failed " +
                                                                                         "in RequestConsentInfoUpdate with error " + e.Message, null);
                                                            }));
            }
            catch (Exception ex)
            {
                // Catches only exceptions raised synchronously while building the request or
                // starting the update. Errors reported later arrive through the failure listeners
                // above.
                LoggerService.LogMessage("ConsentServiceERROR", "ERROR: MainActivity.OnCreate: Exception thrown during consent " +
                                         "management flow: ", ex);
            }
        }

        /* Shows the advertising consent form once it has been loaded, but only when the
           consent information says that consent is required.
        */
        public void DisplayAdvertisingConsentFormIfNecessary(Android.Content.Context context)
        {
            try
            {
                // Guards against a call before any form has loaded. Both fields are set in the
                // same callback, so normally they are null or non-null together.
                if (googleUMPConsentForm != null && googleUMPConsentInformation != null)
                {
                    // Any status value other than the required one is only logged, so users whose
                    // consent is already settled never see the form again.
                    if (googleUMPConsentInformation.ConsentStatus == ConsentStatusRequired)
                    {
                        LoggerService.LogMessage("ConsentServiceDEBUG", "DEBUG: MainActivity.DisplayAdvertisingConsentFormIfNecessary: Consent form " +
                                                 "is being displayed.", null);

                        DisplayAdvertisingConsentForm(context);
                    }
                    else
                    {
                        LoggerService.LogMessage("ConsentServiceDEBUG", "DEBUG: MainActivity.DisplayAdvertisingConsentFormIfNecessary: Consent form " +
                                                 "is not being displayed because consent status is " + googleUMPConsentInformation.ConsentStatus.ToString(), null);
                    }
                }
                else
                {
                    LoggerService.LogMessage("ConsentServiceERROR", "ERROR: MainActivity.DisplayAdvertisingConsentFormIfNecessary: consent form " +
                                             "or consent information missing.", null);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so a failed display never reaches the
                // platform callback that called this method.
                LoggerService.LogMessage("ConsentServiceERROR", "ERROR: MainActivity.DisplayAdvertisingConsentFormIfNecessary: Exception " +
                                         "thrown: ", ex);
            }
        }

        /* Shows the advertising consent form, wrapped in two calls: the form dismissed listener
           on the inside and Show on the outside.

           It is called from DisplayAdvertisingConsentFormIfNecessary. If the form is dismissed
           while consent is still required, the consent flow is started again.
        */
        public void DisplayAdvertisingConsentForm(Android.Content.Context context)
        {
            try
            {
                // Checked again because this public method can be called directly, not only
                // through DisplayAdvertisingConsentFormIfNecessary.
                if (googleUMPConsentForm != null && googleUMPConsentInformation != null)
                {
                    LoggerService.LogMessage("ConsentServiceDEBUG", "DEBUG: MainActivity.DisplayAdvertisingConsentForm: Consent form " +
                                             "is being displayed.", null);

                    // The dismissed listener runs later, after the user closes the form. It reads
                    // the stored consent information at that time to decide whether to start over.
                    googleUMPConsentForm.Show((Activity)context, 
                                              new GoogleUMPConsentFormDismissedListener(f =>
                                              {
                                                  // Handle dismissal by reloading form.
                                                  if (googleUMPConsentInformation.ConsentStatus == ConsentStatusRequired)
                                                  {
                                                      // GetUserConsentForAds repeats the update, load and
                                                      // display steps and overwrites both fields. A user
                                                      // who keeps dismissing the form while consent is
                                                      // still required therefore sees it again each time.
                                                      LoggerService.LogMessage("ConsentServiceERROR", "ERROR: MainActivity.DisplayAdvertisingConsentForm: Consent was dismissed; " +
                                                                               "showing it again because consent is still required.", null);

                                                      GetUserConsentForAds(context);
                                                  }
                                              }));
                }
                else
                {
                    LoggerService.LogMessage("ConsentServiceERROR", "ERROR: MainActivity.DisplayAdvertisingConsentForm: consent form or consent " +
                                             "information missing.", null);
                }
            }
            catch (Exception ex)
            {
                // Covers failures while starting Show, such as a context that is not an Activity.
                // Errors inside the dismissed callback happen later and are not caught here.
                LoggerService.LogMessage("ConsentServiceERROR", "ERROR: MainActivity.DisplayAdvertisingConsentForm: Exception thrown: ", ex);
            }
        }

        // Start of internal classes.

        public class GoogleUMPConsentFormDismissedListener : Java.Lang.Object, IConsentFormOnConsentFormDismissedListener
        {
            /// <summary>
            /// Holds the delegate given by DisplayAdvertisingConsentForm. OnConsentFormDismissed
            /// passes the platform's FormError to it unchanged, and the delegate ignores it and
            /// checks the consent status instead.
            /// </summary>
            private Action<FormError> consentFormDismissedAction;

            public GoogleUMPConsentFormDismissedListener(Action<FormError> failureAction)
            {
                consentFormDismissedAction = failureAction;
            }

            public void OnConsentFormDismissed(FormError f)
            {
                consentFormDismissedAction(f);
            }
        }

        /// <summary>
        /// Extending Java.Lang.Object gives the listener a Java peer, so the platform can call
        /// OnConsentInfoUpdateFailure, which forwards the error to the stored action.
        /// </summary>
        public class GoogleUMPConsentUpdateFailureListener : Java.Lang.Object, IConsentInformationOnConsentInfoUpdateFailureListener
        {
            private Action<FormError> consentUpdateFailureAction;

            public GoogleUMPConsentUpdateFailureListener(Action<FormError> failureAction)
            {
                consentUpdateFailureAction = failureAction;
            }

            public void OnConsentInfoUpdateFailure(FormError f)
            {
                consentUpdateFailureAction(f);
            }
        }

        /// <summary>
        /// The platform calls OnConsentInfoUpdateSuccess once the consent information has been
        /// refreshed. The stored action then decides whether a form should be loaded.
        /// </summary>
        public class GoogleUMPConsentUpdateSuccessListener : Java.Lang.Object, IConsentInformationOnConsentInfoUpdateSuccessListener
        {
            private Action consentUpdateSuccessAction;

            public GoogleUMPConsentUpdateSuccessListener(Action successAction)
            {
                consentUpdateSuccessAction = successAction;
            }

            public void OnConsentInfoUpdateSuccess()
            {
                consentUpdateSuccessAction();
            }
        }

        /// <summary>
        /// Forwards a form load error to its action, which in this class's only use just logs the
        /// message.
        /// </summary>
        public class GoogleUMPFormLoadFailureListener : Java.Lang.Object, UserMessagingPlatform.IOnConsentFormLoadFailureListener
        {
            private Action<FormError> actionFormError;

            public GoogleUMPFormLoadFailureListener(Action<FormError> failureAction)
            {
                actionFormError = failureAction;
            }

            public void OnConsentFormLoadFailure(FormError e)
            {
                actionFormError(e);
            }
        }

        // Listener class used instead of a lambda expression, which cannot be passed
        // directly where a Java listener interface is expected.
        public class GoogleUMPFormLoadSuccessListener : Java.Lang.Object, UserMessagingPlatform.IOnConsentFormLoadSuccessListener
        {
            /// <summary>
            /// Receives the loaded form from the platform. In GetUserConsentForAds this action
            /// stores the form in googleUMPConsentForm and then tries to display it.
            /// </summary>
            Action<IConsentForm> formLoadSuccessAction;

            public GoogleUMPFormLoadSuccessListener(Action<IConsentForm> successAction)
            {
                formLoadSuccessAction = successAction;
            }

            public void OnConsentFormLoadSuccess(IConsentForm f)
            {
                formLoadSuccessAction(f);
            }
        }
    }
}
