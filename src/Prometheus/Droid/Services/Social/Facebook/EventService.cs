/*
 * Sends analytics events to the Facebook SDK app events logger on Android. Both tracking methods
 * turn a null info dictionary into an empty one, create a logger bound to the current main
 * activity and convert the dictionary into an Android Bundle before logging. TrackEvent first maps
 * the shared event enum to an SDK event name string, while TrackCustomEvent logs the name the
 * caller gives.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Xamarin.Facebook.AppEvents;

namespace Prometheus.Droid.Services.Social.Facebook
{
    public class EventService : global::Prometheus.Core.Social.Facebook.IEventService
    {
        /// <summary>
        /// For an enum value that ConvertEventToNative does not map, it throws
        /// NotImplementedException, which happens before LogEvent runs.
        /// </summary>
        public void TrackEvent(global::Prometheus.Core.Social.Facebook.FBAppEventName eventToTrack, Dictionary<string, object> trackInfo)
        {

            // A null dictionary becomes an empty one, so the event is still logged, with an empty
            // Bundle.
            if (trackInfo == null) { trackInfo = new Dictionary<string, object>(); }
            AppEventsLogger logger = AppEventsLogger.NewLogger(MainActivity.GetCurrentInstance);
            Bundle bundle = DictionaryToBundle(trackInfo);            

            logger.LogEvent(ConvertEventToNative(eventToTrack), bundle);

        }

        /// <summary>
        /// Logs eventToTrack exactly as given, so the name bypasses the enum mapping.
        /// </summary>
        public void TrackCustomEvent(string eventToTrack, Dictionary<string, object> trackInfo)
        {

            if (trackInfo == null) { trackInfo = new Dictionary<string, object>(); }
            AppEventsLogger logger = AppEventsLogger.NewLogger(MainActivity.GetCurrentInstance);
            Bundle bundle = DictionaryToBundle(trackInfo);

            logger.LogEvent(eventToTrack, bundle);

        }

        /// <summary>
        /// Converts a dictionary into a Bundle recursively. Strings, doubles, ints and floats
        /// become typed entries, nested dictionaries become child Bundles, and sequences of
        /// dictionaries become a parcelable list of Bundles. Null values and values of any other
        /// type are skipped, so their keys are left out. Example: {"a": 1, "b": {"c": "x"}} gives
        /// int a and a child Bundle b that holds string c.
        /// </summary>
        private Bundle DictionaryToBundle(Dictionary<string, object> dic)
        {

            Bundle bundle = new Bundle();
            // A null element inside a sequence of dictionaries arrives here and yields an empty
            // Bundle.
            if (dic != null)
            {
                foreach (string key in dic.Keys)
                {
                    // Boxed numbers must match the exact type, so a long or decimal value fails
                    // every test and is dropped.
                    if (dic[key] != null && dic[key] is string) { bundle.PutString(key, (string)dic[key]); }
                    else if (dic[key] != null && dic[key] is Dictionary<string, object>) { bundle.PutBundle(key, DictionaryToBundle((Dictionary<string, object>)dic[key])); }
                    else if (dic[key] != null && dic[key] is System.Collections.Generic.IEnumerable<Dictionary<string, object>>)
                    {
                        // A list or array of dictionaries lands here, and each element becomes its
                        // own Bundle.
                        System.Collections.Generic.List<IParcelable> listParcelable = new System.Collections.Generic.List<IParcelable>();
                        foreach (Dictionary<string, object> d in (System.Collections.Generic.IEnumerable<Dictionary<string, object>>)dic[key])
                        {
                            listParcelable.Add(DictionaryToBundle(d));
                        }

                        // Each Bundle is itself IParcelable, which is why the list accepts them
                        // without a cast.
                        bundle.PutParcelableArrayList(key, listParcelable);
                    }

                    else if (dic[key] != null && dic[key] is double) { bundle.PutDouble(key, (double)dic[key]); }
                    else if (dic[key] != null && dic[key] is int) { bundle.PutInt(key, (int)dic[key]); }
                    else if (dic[key] != null && dic[key] is float) { bundle.PutFloat(key, (float)dic[key]); }
                }
            }

            return bundle;

        }

        /// <summary>
        /// Standard events map to AppEventsConstants values, and the rest are sent as literal
        /// strings equal to their member names.
        /// </summary>
        private string ConvertEventToNative(Core.Social.Facebook.FBAppEventName eventToTrack)
        {
            switch (eventToTrack)
            {
                case Core.Social.Facebook.FBAppEventName.AchievedLevel: return AppEventsConstants.EventNameAchievedLevel;
                case Core.Social.Facebook.FBAppEventName.AddedPaymentInfo: return AppEventsConstants.EventNameAddedPaymentInfo;
                case Core.Social.Facebook.FBAppEventName.AddedToCart: return AppEventsConstants.EventNameAddedToCart;
                case Core.Social.Facebook.FBAppEventName.AddedToWishlist: return AppEventsConstants.EventNameAddedToWishlist;
                case Core.Social.Facebook.FBAppEventName.CompletedRegistration: return AppEventsConstants.EventNameCompletedRegistration;
                case Core.Social.Facebook.FBAppEventName.CompletedTutorial: return AppEventsConstants.EventNameCompletedTutorial;
                case Core.Social.Facebook.FBAppEventName.InitiatedCheckout: return AppEventsConstants.EventNameInitiatedCheckout;
                case Core.Social.Facebook.FBAppEventName.Purchased: return AppEventsConstants.EventNamePurchased;
                case Core.Social.Facebook.FBAppEventName.Rated: return AppEventsConstants.EventNameRated;
                case Core.Social.Facebook.FBAppEventName.Searched: return AppEventsConstants.EventNameSearched;
                case Core.Social.Facebook.FBAppEventName.SpentCredits: return AppEventsConstants.EventNameSpentCredits;
                case Core.Social.Facebook.FBAppEventName.UnlockedAchievement: return AppEventsConstants.EventNameUnlockedAchievement;
                case Core.Social.Facebook.FBAppEventName.ViewedContent: return AppEventsConstants.EventNameViewedContent;
                case Core.Social.Facebook.FBAppEventName.Contact: return "Contact";
                case Core.Social.Facebook.FBAppEventName.CustomizeProduct: return "CustomizeProduct";
                case Core.Social.Facebook.FBAppEventName.Donate: return "Donate";
                case Core.Social.Facebook.FBAppEventName.FindLocation: return "FindLocation";
                case Core.Social.Facebook.FBAppEventName.Schedule: return "Schedule";
                case Core.Social.Facebook.FBAppEventName.StartTrial: return "StartTrial";
                case Core.Social.Facebook.FBAppEventName.SubmitApplication: return "SubmitApplication";
                case Core.Social.Facebook.FBAppEventName.Subscribe: return "Subscribe";
                case Core.Social.Facebook.FBAppEventName.AdImpression: return "AdImpression";
                case Core.Social.Facebook.FBAppEventName.AdClick: return "AdClick";
            }

            // Reached by any value that has no case, including an integer cast to the enum outside
            // its members; the exception propagates out of TrackEvent.
            throw new NotImplementedException("Event " + eventToTrack.ToString() + " is not implemented");

        }

    }
}
