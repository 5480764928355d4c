/*
 * Application subclass that tracks whether a main page has been set and gives the rest of the app
 * static helpers for dialogs and navigation. Setting MainPage through this class sets IsReady and
 * raises OnApplicationReady. Each helper takes SyncLock and returns null while IsReady is false.
 * Otherwise it delegates to the main page's INavigationPage implementation when there is one, or
 * to the built-in Page and INavigation methods when there is not.
 */
using Lorvara.Core.Models;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;
using Valsaria.Resources;
using Valsaria.UI.Pages;

namespace Valsaria.UI
{
    public class XamarinApplication : Application
    {
        /// <summary>
        /// The lock covers only the readiness check and the start of each call; the returned task
        /// completes after the lock has been released.
        /// </summary>
        private static readonly Object SyncLock = new object();
        /// <summary>
        /// Static, so it is shared by the whole process; every new instance resets it to false in
        /// the constructor.
        /// </summary>
        public static bool IsReady { get; internal set; }
        public event EventHandler OnApplicationReady;



        /// <summary>
        /// Declared with new, so this setter runs only for assignments made through a
        /// XamarinApplication-typed reference. Writes through Application.Current, which is typed
        /// Application, go to the base property and leave IsReady and the event untouched. The
        /// event fires on every such assignment, not only the first.
        /// </summary>
        public new Page MainPage
        {
            get => base.MainPage;
            set
            {
                base.MainPage = value;
                IsReady = true;
                if (this.OnApplicationReady != null)
                {
                    this.OnApplicationReady(this, new EventArgs());
                }
            }
        }

        public XamarinApplication() : base()
        {
            IsReady = false;
            // Configs.Initialize runs before any page exists, while IsReady is still false.
            Configs.Initialize();
        }

        /// <summary>
        /// Show an alert dialog with one button
        /// </summary>
        /// <returns>Task with empty return type</returns>
        public static Task ShowAlert( string title, string message, string cancel)
        {
            lock (SyncLock)
            {
                // Callers that await the result must check for null first, since awaiting a null
                // Task throws NullReferenceException.
                if (IsReady)
                {
                    // The type test also binds navigationPage, so a main page that implements
                    // INavigationPage supplies its own dialog and navigation behaviour.
                    if (Current.MainPage is INavigationPage navigationPage)
                    {
                        return navigationPage.ShowAlert(title, message, cancel);
                    }
                    else
                    {
                        return Current.MainPage.DisplayAlert(title, message, cancel);
                    }
                }
                else
                    return null;
            }     
        }

        /// <summary>
        /// Show an alert dialog with two buttons
        /// </summary>
        /// <returns>Task whith boolean return type. True if confirm, false otherwise</returns>
        public static Task<bool> ShowAlertForResult(string title, string message, string accept, string cancel)
        {
            lock (SyncLock)
            {
                if (IsReady)
                {
                    if (Current.MainPage is INavigationPage navigationPage)
                    {
                        return navigationPage.ShowAlertForResult(title, message, accept, cancel);
                    }
                    else
                    {
                        // This DisplayAlert overload completes with true when the accept button is
                        // chosen and false for cancel.
                        return Current.MainPage.DisplayAlert(title, message, accept, cancel);
                    }
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Offers no destructive button; ShowDangerActionSheet adds one.
        /// </summary>
        public static Task<string> ShowActionSheet(string title, string cancelButton, params string[] otherButtons)
        {
            lock (SyncLock)
            {
                if (IsReady)
                {
                    if (Current.MainPage is INavigationPage navigationPage)
                    {
                        return navigationPage.ShowActionSheet(title, cancelButton, otherButtons);
                    }
                    else
                    {
                        // Passing null as the destruction argument leaves out the destructive
                        // button.
                        return Current.MainPage.DisplayActionSheet(title, cancelButton, null, otherButtons);
                    }
                }
                else
                    return null;
            }
        }

        public static Task<string> ShowDangerActionSheet(string title, string cancelButton, string dangerButton, params string[] otherButtons)
        {
            lock (SyncLock)
            {
                if (IsReady)
                {
                    if (Current.MainPage is INavigationPage navigationPage)
                    {
                        return navigationPage.ShowDangerActionSheet(title, cancelButton, dangerButton, otherButtons);
                    }
                    else
                    {
                        // Here dangerButton fills the destruction slot of DisplayActionSheet.
                        return Current.MainPage.DisplayActionSheet(title, cancelButton, dangerButton, otherButtons);
                    }
                }
                else
                    return null;
            }           
        }

        /// <summary>
        /// Without an INavigationPage main page, the push goes onto the main page's own Navigation
        /// stack.
        /// </summary>
        public static Task PushNewPage(Page pageToPush, bool animated = true)
        {
            lock (SyncLock)
            {
                if (IsReady)
                {
                    if (Current.MainPage is INavigationPage navigationPage)
                    {
                        return navigationPage.PushNewPage(pageToPush, animated);
                    }
                    else
                    {
                        return Current.MainPage.Navigation.PushAsync(pageToPush, animated);
                    }
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// In the fallback path, this removes and returns the top page of the main page's
        /// Navigation stack.
        /// </summary>
        public static Task<Page> PopBack(bool animated = true)
        {
            lock (SyncLock)
            {
                if (IsReady)
                {
                    if (Current.MainPage is INavigationPage navigationPage)
                    {
                        return navigationPage.PopBack(animated);
                    }
                    else
                    {
                        return Current.MainPage.Navigation.PopAsync(animated);
                    }
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Modal pages go on the separate modal stack, so they are closed with CloseModalPage
        /// rather than PopBack.
        /// </summary>
        public static Task OpenModalPage(Page modalPageToOpen, bool animated = true)
        {
            lock (SyncLock)
            {
                if (IsReady)
                {
                    if (Current.MainPage is INavigationPage navigationPage)
                    {
                        return navigationPage.OpenModalPage(modalPageToOpen, animated);
                    }
                    else
                    {
                        return Current.MainPage.Navigation.PushModalAsync(modalPageToOpen, animated);
                    }
                }
                else
                    return null;
            }          
        }

        public static Task<Page> CloseModalPage(bool animated = true)
        {
            lock (SyncLock)
            {
                if (IsReady)
                {
                    if (Current.MainPage is INavigationPage navigationPage)
                    {
                        return navigationPage.CloseModalPage(animated);
                    }
                    else
                    {
                        return Current.MainPage.Navigation.PopModalAsync(animated);
                    }
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Return to main page and pop all the navigation stack
        /// </summary>
        /// <param name="animated">Animaion</param>
        /// <returns>Navigation Task</returns>
        public static Task ReturnToMainPage(bool animated = true)
        {
            lock (SyncLock)
            {
                if (IsReady)
                {
                    if (Current.MainPage is INavigationPage navigationPage)
                    {
                        return navigationPage.ReturnToMainPage(animated);
                    }
                    else
                    {
                        // PopToRootAsync leaves only the root page on the main page's stack.
                        return Current.MainPage.Navigation.PopToRootAsync(animated);
                    }
                }
                else
                    return null;
            }       
        }

        /// <summary>
        /// Main page replacing. Using this function you can change the main page structure/category
        /// </summary>
        /// <param name="newMainPage">New main page to be displayed</param>
        public static async void ReplaceMainPage(Page newMainPage)
        {
            // The body contains no await, so it runs synchronously within the call, and it does
            // not check IsReady.
            lock (SyncLock)
            {
                // Current is typed Application, so this assigns the base MainPage. If no page was
                // set earlier through a XamarinApplication reference, IsReady stays false and
                // every helper above keeps returning null.
                Current.MainPage = newMainPage;
            }
        }
    }
}
