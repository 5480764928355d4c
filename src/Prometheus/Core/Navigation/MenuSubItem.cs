/*
 * A selectable child menu item. It has the same text, icon, action, page and unread-badge logic as
 * MenuListItem, but no expansion state and no nested items.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Valsaria;
using Valsaria.UI;
using static Valsaria.UI.Themes.Instantiator;
using Prometheus.UtilityPages;

namespace Prometheus.Core.Navigation {
    public class MenuSubItem : IMenuSelectableItem {

        public string Text { get; set; }
        public InstanceNewPage PageToPush { get; set; }

        public string imageSource { get; set; }
        public EventHandler Action { get; set; }
        public bool MenuDinamico { get; set; }
        public string FAImage { get; set; }
        /// <summary>
        /// Shows the count as is below 100 and as "99+" from 100 upward, so 120 gives "99+".
        /// </summary>
        public string DaLeggere {
            get {
                if (non_letti < 100) {
                    return non_letti.ToString();
                } else {
                    return "99+";
                }
                
            }
        }

        public int non_letti { get; set; }

        /// <summary>
        /// True only on iOS with a non-zero count. BadgeVisible applies the same count rule on
        /// every other platform, so the two are never both true.
        /// </summary>
        public bool BadgeVisibleiOS {
            get {
                if (non_letti == 0 || Device.RuntimePlatform != "iOS") {
                    return false;
                }
                return true;

            }
        }
        public bool BadgeVisible {
            get {
                if (non_letti == 0 || Device.RuntimePlatform == "iOS") {
                    return false;
                }
                return true;

            }
        }

        public EventHandler GetAction()
        {
            return Action;
        }

        
        public InstanceNewPage GetPageToPush()
        {
            return PageToPush;
        }

        
        public bool? GetShowAdminActivities()
        {
            return ShowAdminActivities;
        }
        /// <summary>
        /// Defaults to false, and this is the value GetShowAdminActivities returns.
        /// </summary>
        public bool? ShowAdminActivities { get; set; } = false;
        public int order { get; set; } = 100;
    }
}
