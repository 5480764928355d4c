/*
 * Radio-style selector whose options are built from strings or from label and view pairs. Each
 * option becomes a RadioView that holds a reference back to this control and is added to
 * buttonsView. Select clears every option and then marks the first one whose Value matches, and
 * GetValueSelected and IsValueValid read that choice back. InitializeComponent must run before
 * LoadView, because buttonsView comes from the XAML.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.UI.Widgets.Core;
using Lorvara.Core.Models.Interfaces;

namespace Valsaria.UI.Widgets
{
    public partial class RadioButtonView : ContentView, ILorvaraValidableView
    {
        private List<Valsaria.UI.Widgets.Core.RadioView> Buttons { get; set; } = new List<Valsaria.UI.Widgets.Core.RadioView>();

        private Valsaria.UI.Widgets.Core.RadioView SelectedRadioBtn { get; set; }
        public EventHandler ValueChanged { get; set; }

        public RadioButtonView(params string[] args)
        {
            InitializeComponent();
            LoadView(GetDefaultDataSource(args));
        }

        public RadioButtonView(List<string> args)
        {
            InitializeComponent();
            LoadView(GetDefaultDataSource(args));
        }

        public RadioButtonView(List<KeyValuePair<string, View>> args)
        {
            InitializeComponent();
            LoadView(args);
        }

        /// <summary>
        /// Adds the options in the given order; a pair with a null view makes a text-only option.
        /// </summary>
        private void LoadView(IEnumerable<KeyValuePair<string, View>> args)
        {
            foreach (var item in args)
            {
                Valsaria.UI.Widgets.Core.RadioView rb = new Valsaria.UI.Widgets.Core.RadioView(item.Key, this, item.Value);
                Buttons.Add(rb);
                this.buttonsView.Children.Add(rb);
            }
        }

        /// <summary>
        /// Returns the internal list itself rather than a copy.
        /// </summary>
        public List<Valsaria.UI.Widgets.Core.RadioView> GetValori()
        {
            return this.Buttons;
        }

        private List<KeyValuePair<string, View>> GetDefaultDataSource(IEnumerable<string> args)
        {
            List<KeyValuePair<string, View>> _filters = new List<KeyValuePair<string, View>>();
            foreach (string item in args)
            {
                KeyValuePair<string, View> kv = new KeyValuePair<string, View>(item, null);
                _filters.Add(kv);
            }
            return _filters;
        }

        /// <summary>
        /// With an empty list this returns and leaves the previous selection in place. Select(null)
        /// clears every option and raises ValueChanged. Otherwise the first option whose Value
        /// equals val is selected, and ValueChanged is raised only on a match. With options "A" and
        /// "B", Select("C") leaves nothing selected and raises no event.
        /// </summary>
        public void Select(string val = null)
        {
            if (this.Buttons == null || this.Buttons.Count == 0)
            {
                return;
            }
            this.SelectedRadioBtn = null;
            if (val == null)
            {
                for (int i = 0; i < this.Buttons.Count; i++)
                {
                    this.Buttons[i].IsSelected = false;
                }

                ValueChanged?.Invoke(this, new EventArgs());
                return;
            }

            for (int i = 0; i < this.Buttons.Count; i++)
            {
                this.Buttons[i].IsSelected = false;
            }

            for (int i = 0; i < this.Buttons.Count; i++)
            {
                // Plain string equality, so the match is case-sensitive.
                if (this.Buttons[i].Value.Equals(val))
                {
                    this.Buttons[i].IsSelected = true;
                    this.SelectedRadioBtn = this.Buttons[i];
                    ValueChanged?.Invoke(this, new EventArgs());
                    return;
                }
            }
        }

        public void MostraNascondi(Valsaria.UI.Widgets.Core.RadioView val, bool mostra)
        {
            val.IsVisibile = mostra;
        }

        public string GetValueSelected()
        {
            if (this.SelectedRadioBtn != null)
            {
                return this.SelectedRadioBtn.Value;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// True only when an option is selected and its value is not blank.
        /// </summary>
        public bool IsValueValid()
        {
            return !string.IsNullOrWhiteSpace(GetValueSelected());
        }
    }
}
