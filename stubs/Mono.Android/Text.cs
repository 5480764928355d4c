// Stand-in of Mono.Android (the Android platform binding, not served here): Android.Text, Android.Text.Method and Android.Text.Util, only the members the head calls.
using System;
using Android.Graphics.Drawables;

namespace Android.Text
{
    public interface ISpanned : Java.Lang.ICharSequence { }

    public sealed class SpannedString : Java.Lang.Object, ISpanned
    {
        readonly string text;
        public SpannedString(string source) { text = source ?? ""; }
        public int Length() => text.Length;
        public char CharAt(int index) => text[index];
        public override string ToString() => text;
    }

    public static class Html
    {
        public interface IImageGetter { Drawable GetDrawable(string source); }
        public interface ITagHandler { }
        /// <summary>
        /// Returns the source unchanged in this stub, with no markup parsed and both handlers
        /// ignored, unlike Android, which turns the HTML into styled text.
        /// </summary>
        public static ISpanned FromHtml(string source, IImageGetter imageGetter, ITagHandler tagHandler) => new SpannedString(source);
    }

    [Flags]
    public enum InputTypes { ClassNumber = 2 }

    public static class TextUtils
    {
        public sealed class TruncateAt : Java.Lang.Object
        {
            TruncateAt() { }
            public static TruncateAt End { get; } = new TruncateAt();
        }
    }

    public class TextChangedEventArgs : EventArgs { }
}

namespace Android.Text.Method
{
    public interface IMovementMethod { }

    public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
    {
        static LinkMovementMethod instance;
        public static IMovementMethod Instance => instance ??= new LinkMovementMethod();
    }
}

namespace Android.Text.Util
{
    [Flags]
    public enum MatchOptions { WebUrls = 1, EmailAddresses = 2, PhoneNumbers = 4, MapAddresses = 8, All = 15 }

    public static class Linkify { }
}
