using System;
using System.Collections.Generic;

namespace Prometheus.Core.Social.Facebook
{
    /// <summary>
    /// Describes the Avaiable standard event trackable with FBSdk
    /// </summary>
    public enum FBAppEventName
    {
        /// <summary>
        /// Members number up from 0 in listed order. Inserting one shifts every later value, which
        /// matters wherever the number is stored or mapped by position.
        /// </summary>
        AchievedLevel,
        AddedPaymentInfo,
        AddedToCart,
        AddedToWishlist,
        CompletedRegistration,
        CompletedTutorial,
        InitiatedCheckout,
        Purchased,
        Rated,
        Searched,
        SpentCredits,
        UnlockedAchievement,
        ViewedContent,
        Contact,
        CustomizeProduct,
        Donate,
        FindLocation,
        Schedule,
        SubscriptionHeartbeat,
        StartTrial,
        SubmitApplication,
        Subscribe,
        /// <summary>
        /// AdImpression and AdClick come last, so members appended after them leave all earlier
        /// values unchanged.
        /// </summary>
        AdImpression,
        AdClick,
        sentFormMail
    }

    /// <summary>
    /// The logs APP Events interface. to send global informations to facebook SDK
    /// </summary>
    public interface IEventService
    {
        /// <summary>
        /// Reportes important events emitted from the application
        /// </summary>
        /// <param name="eventToTrack">Event to track.</param>
        /// <param name="trackInfo">Track info.</param>
        void TrackEvent(FBAppEventName eventToTrack, Dictionary<String, Object> trackInfo);

        /// <summary>
        /// Tracks custom events emitted from the application
        /// </summary>
        /// <param name="eventToTrack">Event name.</param>
        /// <param name="trackInfo">Track info.</param>
        void TrackCustomEvent(string eventToTrack, Dictionary<String, Object> trackInfo);
    }
}
