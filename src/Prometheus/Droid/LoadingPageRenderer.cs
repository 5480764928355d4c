/*
 * Sets the activity's requested orientation each time the page's window visibility changes. A
 * SlotPage turns landscape when shown, any other page turns portrait, and a page whose window is
 * gone resets to portrait. OrientationChanged is raised after each request.
 */
using System;

using Android.Content;
using Android.Content.PM;
using Android.Util;
using Android.Views;
using Prometheus.SlotMachine;
using Xamarin.Forms.Platform.Android;

namespace Prometheus.Droid
{
  public class LoadingPageRenderer : PageRenderer
    {
        public LoadingPageRenderer(Context context) : base(context)
        {
        }

      

        /// <summary>
        /// -1 marks "not recorded yet"; the activity's requested orientation is stored the first
        /// time the page becomes visible.
        /// </summary>
        ScreenOrientation _previousOrientation = (ScreenOrientation)(-1);

        protected override void OnWindowVisibilityChanged(ViewStates visibility)
        {
            base.OnWindowVisibilityChanged(visibility);
            // The cast assumes the renderer's context is an Activity.
            var activity = (global::Android.App.Activity)Context;

            if (visibility == ViewStates.Gone)
            {
                // Gone resets to portrait whatever page type this is.
                activity.RequestedOrientation = ScreenOrientation.Portrait;
                Prometheus.OrientationChanged?.Invoke(this, new EventArgs());
            }
            else if (visibility == ViewStates.Visible)
            {
                if (_previousOrientation == (ScreenOrientation)(-1))
                {
                    _previousOrientation = activity.RequestedOrientation;
                }

                if (this.Element is SlotPage)
                {
                    activity.RequestedOrientation = ScreenOrientation.Landscape;
                    Prometheus.OrientationChanged?.Invoke(this, new EventArgs());
                } 
                else
                {
                    activity.RequestedOrientation = ScreenOrientation.Portrait;
                    Prometheus.OrientationChanged?.Invoke(this, new EventArgs());
                }
            }
        }

      
    }
}
