/*
 * Defines three list rows for notification settings, each shown as a switch cell: a category row
 * that can hold subcategories, and fixed news and community rows. Each row keeps its on/off state
 * twice. One copy is a server-style flag: notifiche_abilitate as an int, or notifica as "1"/"0".
 * The other is a cached "true"/"false" string in _value. Value fills the cache from the flag on
 * the first read and writes both on set, while BindableValue always reads the flag directly. Only
 * ShowNecessaryLabel raises PropertyChanged.
 */
using System;
using System.Collections.Generic;
using Lorvara.Core.Models.Interfaces;

namespace Prometheus.Core.Entities.LorvaraEntities
{
    /// <summary>
    /// Represents a category of settings
    /// </summary>
    public class SettingsCategory : ILorvaraListViewItem, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// The unique id representing the Settings
        /// </summary>
        public string id { get; set; }
        /// <summary>
        /// Name and description text comes in pairs, one pair per suffix. None of them feed Text,
        /// which uses nome.
        /// </summary>
        public string id_attivita { get; set; }
        public string nome_it { get; set; }
        public string nome_en { get; set; }
        public string descrizione_it { get; set; }
        public string descrizione_en { get; set; }
        public string ordine { get; set; }
        public string id_categoria { get; set; }
        public string posizione { get; set; }
        public string nome_al { get; set; }
        public string descrizione_al { get; set; }
        public string nome_es { get; set; }
        public string descrizione_es { get; set; }
        public string nome_fr { get; set; }
        public string descrizione_fr { get; set; }
        public string nome_de { get; set; }
        public string descrizione_de { get; set; }
        public string nome_ru { get; set; }
        public string descrizione_ru { get; set; }
        /// <summary>
        /// Only 1 counts as enabled for Value and BindableValue; any other number counts as
        /// disabled.
        /// </summary>
        public int notifiche_abilitate { get; set; }
        /// <summary>
        /// Nested categories of the same type. A non-empty list turns on ShowRightArrow.
        /// </summary>
        public List<SettingsCategory> sottocategorie { get; set; }


        /// <summary>
        /// The name of the category
        /// </summary>
        public string nome { get; set; }
        /// <summary>
        /// Text is an alias of nome, so setting either changes both.
        /// </summary>
        public string Text { get => nome; set => nome = value; }
        public FormListViewCellType cellType { get => FormListViewCellType.SwitchCell; }
        /// <summary>
        /// Cache behind Value. While it holds text, Value returns it without looking at
        /// notifiche_abilitate.
        /// </summary>
        public string _value { get; set; }

        /// <summary>
        /// The getter fills the cache only when it is null, empty or whitespace. After that,
        /// changing notifiche_abilitate directly no longer changes Value, though BindableValue
        /// follows the flag.
        /// </summary>
        public string Value
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_value))
                {
                    // Example: with _value null and notifiche_abilitate 1, the first read stores
                    // and returns "true". Later setting notifiche_abilitate to 0 still leaves
                    // Value "true".
                    if (notifiche_abilitate == 1)
                        _value = "true";
                    else
                        _value = "false";
                }
                return _value;
            }
            set
            {
                // Only the exact string "true" enables. "True", "1" or null all set
                // notifiche_abilitate to 0 and the cache to "false".
                if (value == "true")
                {
                    notifiche_abilitate = 1;
                    _value = "true";
                }
                else
                {
                    notifiche_abilitate = 0;
                    _value = "false";
                }
            }
        }
        /// <summary>
        /// The key is built from id on each read, e.g. id "7" gives "categoria_7", and a null id
        /// gives "categoria_". Assignments are discarded.
        /// </summary>
        public string Tag { get => "categoria_" + id; set => value = null; }
        public bool IsValid => true;
        public bool SkipValue { get; set; } = false;

        bool _showNecessaryLabel { get; set; }
        /// <summary>
        /// Raises PropertyChanged for ShowNecessaryLabel on every set when a handler is attached.
        /// Other properties here change without notification.
        /// </summary>
        public bool ShowNecessaryLabel
        {
            get => _showNecessaryLabel;
            set
            {
                _showNecessaryLabel = value;
                if(PropertyChanged != null)
                    this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(ShowNecessaryLabel)));
            }
        }
        public string NecessaryLabel { get; set; }
        public bool ShowNecessaryLabelAndroid => ShowNecessaryLabel && Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android;
        public bool IsNecessary { get; set; } = true;
        /// <summary>
        /// The arrow shows only when subcategories exist; a null list counts as none.
        /// </summary>
        public bool ShowRightArrow => sottocategorie != null && sottocategorie.Count > 0;
        public bool IsEnabled { get; set; } = true;
        public bool IsVisible { get; set; } = true;
        /// <summary>
        /// Reads notifiche_abilitate, not the cached _value, so the two can differ after a direct
        /// flag change.
        /// </summary>
        public object BindableValue => notifiche_abilitate == 1;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Stored handler for the row; this class never calls it.
        /// </summary>
        public EventHandler Action { get; set; }
        /// <summary>
        /// Always null; assignments are discarded.
        /// </summary>
        public string PlaceHolder { get => null; set => value = null; }
    }

    /// <summary>
    /// News related settings
    /// </summary>
    public class SettingsNews : ILorvaraListViewItem, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Always a switch cell; the single news flag lives in notifica.
        /// </summary>
        public FormListViewCellType cellType { get => FormListViewCellType.SwitchCell; }
        public string id_attivita { get; set; }
        public string id_iscritto { get; set; }

        public bool SkipValue { get; set; } = false;
        public bool IsValid => true;
        public string NecessaryLabel { get; set; }
        public string _value { get; set; }

        /// <summary>
        /// The string "1" means enabled. Any other value, including null, means disabled.
        /// </summary>
        public string notifica { get; set; }
        bool _showNecessaryLabel { get; set; }

        /// <summary>
        /// Raises PropertyChanged on every set when a handler is attached.
        /// </summary>
        public bool ShowNecessaryLabel
        {
            get => _showNecessaryLabel;
            set
            {
                _showNecessaryLabel = value;
                if(PropertyChanged != null)
                    this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(ShowNecessaryLabel)));
            }
        }
        public bool ShowNecessaryLabelAndroid => ShowNecessaryLabel && Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android;
        public bool ShowRightArrow => false;
        /// <summary>
        /// Fixed key "news"; assignments are discarded.
        /// </summary>
        public string Tag { get => "news"; set => value = null; }
        public string Text { get; set; }

        /// <summary>
        /// Same caching as SettingsCategory.Value, but it reads and writes notifica as "1"/"0".
        /// Example: notifica "1" and an empty cache give "true", and setting "false" stores
        /// notifica "0".
        /// </summary>
        public string Value
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_value))
                {
                    if (notifica == "1")
                        _value = "true";
                    else
                        _value = "false";
                }
                return _value;
            }
            set
            {
                if (value == "true")
                {
                    notifica = "1";
                    _value = "true";
                }
                else
                {
                    notifica = "0";
                    _value = "false";
                }
            }
        }
        public bool IsEnabled { get; set; } = true;
        public bool IsVisible { get; set; } = true;
        public bool IsNecessary { get; set; } = true;
        /// <summary>
        /// Reads notifica directly, so it can differ from a cached Value.
        /// </summary>
        public object BindableValue => notifica == "1";
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public string PlaceHolder { get => null; set => value = null; }
    }

    /// <summary>
    /// Community Related settings
    /// </summary>
    public class SettingsCommunity : ILorvaraListViewItem, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Same structure as SettingsNews, differing only in its Tag key.
        /// </summary>
        public FormListViewCellType cellType { get => FormListViewCellType.SwitchCell; }
        public string id_attivita { get; set; }
        public string id_iscritto { get; set; }
        public string NecessaryLabel { get; set; }
        public bool SkipValue { get; set; } = false;

        public bool IsValid => true;

        /// <summary>
        /// The string "1" means enabled. Any other value, including null, means disabled.
        /// </summary>
        public string notifica { get; set; }
        bool _showNecessaryLabel { get; set; }

        public bool ShowNecessaryLabel
        {
            get => _showNecessaryLabel;
            set
            {
                _showNecessaryLabel = value;
                if(PropertyChanged != null)
                    this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(ShowNecessaryLabel)));
            }
        }
        public bool ShowNecessaryLabelAndroid => ShowNecessaryLabel && Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android;
        public bool ShowRightArrow => false;
        /// <summary>
        /// Fixed key "community"; assignments are discarded.
        /// </summary>
        public string Tag { get => "community"; set => value = null; }
        public string Text { get; set; }
        public string _value { get; set; }

        /// <summary>
        /// Fills the cache from notifica only when the cache is blank. Only the exact string "true"
        /// enables on set.
        /// </summary>
        public string Value
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_value))
                {
                    if (notifica == "1")
                        _value = "true";
                    else
                        _value = "false";
                }
                return _value;
            }
            set
            {
                if (value == "true")
                {
                    notifica = "1";
                    _value = "true";
                }
                else
                {
                    notifica = "0";
                    _value = "false";
                }
            }
        }
        public bool IsEnabled { get; set; } = true;
        public bool IsVisible { get; set; } = true;
        public bool IsNecessary { get; set; } = true;
        /// <summary>
        /// Reads notifica directly, not the cached Value.
        /// </summary>
        public object BindableValue => notifica == "1";
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public string PlaceHolder { get => null; set => value = null; }
    }
}
