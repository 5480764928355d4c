/*
 * A selectable menu entry with text, icons, an action, a page to push, sub-items and an unread
 * count shown as a badge. GetAction, GetPageToPush and GetShowAdminActivities return the matching
 * properties unchanged. Setting IsExpanded raises OnExpandValueChanged only when the stored value
 * really changes, so assigning the same value twice fires nothing.
 */
using System;
using System.Collections.Generic;
using Valsaria;
using Valsaria.UI;
using static Valsaria.UI.Themes.Instantiator;
using Prometheus.UtilityPages;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Prometheus.Core.Navigation {
    public class MenuListItem : IMenuSelectableItem{

        public string Text { get; set; }
        public bool BlinkSupported { get; set; }
        public InstanceNewPage PageToPush { get; set; }

        public string imageSource { get; set; }

        public string FAImage { get; set; }

        
        public bool MenuDinamico { get; set; }
        public bool IsNotifiche { get; set; }
        public bool Underline { get; set; }
        public bool IsButton { get; set; }
        public bool ViewFaImage { get; set; }
        public bool IsHeader { get; set; }
        public EventHandler Action { get; set; }

        /// <summary>
        /// Caps the displayed count at two digits: 5 gives "5", 99 gives "99", and 100 or more
        /// gives "99+". A negative value is shown as its own number.
        /// </summary>
        public string DaLeggere {
            get {
                if (non_letti < 100)
                {
                    return non_letti.ToString();
                }
                else
                {
                    return "99+";
                }

            }
        }

        public int non_letti { get; set; }

        /// <summary>
        /// Shows the badge only on iOS and only when non_letti is not zero. BadgeVisible covers
        /// every other platform, so at most one of the two is true.
        /// </summary>
        public bool BadgeVisibleiOS {
            get {
                if (non_letti == 0 || Device.RuntimePlatform != "iOS")
                {
                    return false;
                }
                return true;

            }
        }
        /// <summary>
        /// Counterpart of BadgeVisibleiOS for every platform other than iOS, with the same
        /// zero-count rule.
        /// </summary>
        public bool BadgeVisible {
            get {
                if (non_letti == 0 || Device.RuntimePlatform == "iOS")
                {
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

        public EventHandler OnExpandValueChanged { get; set; }

        public bool IsExpanded {
            get {
                return _isExpanded;
            }
            set {
                var _oldValue = _isExpanded;
                _isExpanded = value;
                if (_isExpanded != _oldValue)
                {
                    this.OnExpandValueChanged?.Invoke(this, new EventArgs());
                }
            }
        }

        public List<MenuSubItem> SubItems { get; set; }

       
        
        /// <summary>
        /// Starts as true, so an item counts as expanded until it is set otherwise.
        /// </summary>
        private bool _isExpanded { get; set; } = true;
        /// <summary>
        /// Nullable, but starts as false rather than null.
        /// </summary>
        public bool? ShowAdminActivities { get; set; } = false;
        /// <summary>
        /// Defaults to 100 when no order is assigned.
        /// </summary>
        public int order { get; set; } = 100;
        
    }
}
