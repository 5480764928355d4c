/*
 * Builds the chat bubble cells from a Messaggio bound as each cell's BindingContext. The
 * MessageCell constructor takes a direction and a MessageKind and picks the body for that kind: a
 * picture, a glyph and attachment-name row, or plain text. Below the body it adds a subtitle, and
 * for outgoing bubbles a read mark. It then wraps everything in a coloured Frame inside a padded
 * ContentView. The eight small subclasses each fix one direction and one kind. DisclaimerViewCell
 * and LoaderCell are standalone rows for system notices and for paging.
 */
using System;
using Prometheus.Core;
using Prometheus.UI.Widgets;
using Xamarin.Forms;

namespace Prometheus.Admin.Chat.BraviroChatWD.CustomCells
{
    /// <summary>
    /// Text is the fallback body. Audio and Media share one layout and differ only in the glyph
    /// shown. Image swaps the text for a 200 by 200 picture.
    /// </summary>
    public enum MessageKind { Text, Image, Audio, Media }

    /// <summary>
    /// One chat bubble bound to a Messaggio. Incoming bubbles sit on the left with the sender's
    /// subtitle; outgoing ones sit on the right with the own subtitle and the read mark. The chat
    /// lists are turned 180 degrees, so each bubble is turned back.
    /// </summary>
    public abstract class MessageCell : ViewCell
    {
        /// <summary>
        /// Every element is built once per cell. Only the bindings change as the cell is reused, so
        /// all per-message content must come from properties of the bound Messaggio, such as Testo,
        /// DinamicSource, nome_allegato, CheckColor and LettoText.
        /// </summary>
        protected MessageCell(bool outgoing, MessageKind kind)
        {
            var content = new StackLayout { Spacing = 4 };
            // The same colour is used by the text body and the attachment row, so an attachment
            // stays readable on either bubble background.
            var textColor = outgoing ? Color.White : Color.FromHex("#303030");

            switch (kind)
            {
                case MessageKind.Image:
                    var image = new Image { HeightRequest = 200, WidthRequest = 200, Aspect = Aspect.AspectFill };
                    image.SetBinding(Image.SourceProperty, "DinamicSource");
                    content.Children.Add(image);
                    break;
                case MessageKind.Audio:
                case MessageKind.Media:
                    var row = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 8 };
                    row.Children.Add(new PFontAwesomeLabel { Text = kind == MessageKind.Audio ? "\uF028" : "\uF15B", TextColor = textColor, VerticalOptions = LayoutOptions.Center });
                    var name = new Label { TextColor = textColor, FontSize = 14, VerticalOptions = LayoutOptions.Center };
                    name.SetBinding(Label.TextProperty, "nome_allegato");
                    row.Children.Add(name);
                    content.Children.Add(row);
                    break;
                default:
                    var text = new Label { TextColor = textColor, FontSize = 15 };
                    text.SetBinding(Label.TextProperty, "Testo");
                    content.Children.Add(text);
                    break;
            }

            var subtitle = new Label { FontSize = 11, TextColor = outgoing ? Color.FromHex("#EEEEEE") : Color.Gray };
            // The property name depends on the direction, so each bubble shows only the subtitle
            // meant for its side.
            subtitle.SetBinding(Label.TextProperty, outgoing ? "CellSubtitleMine" : "CellSubtitleTheirs");
            // Outgoing bubbles put the subtitle, a check glyph whose colour is bound to CheckColor
            // and the LettoText label in one horizontal row. Incoming bubbles show the subtitle
            // alone.
            if (outgoing)
            {
                var check = new PFontAwesomeLabel { Text = "\uF00C", FontSize = 11 };
                check.SetBinding(Label.TextColorProperty, "CheckColor");
                var letto = new Label { FontSize = 11, TextColor = Color.FromHex("#EEEEEE") };
                letto.SetBinding(Label.TextProperty, "LettoText");
                content.Children.Add(new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 4, Children = { subtitle, check, letto } });
            }
            else
            {
                content.Children.Add(subtitle);
            }

            var bubble = new Frame
            {
                HasShadow = false,
                CornerRadius = 12,
                Padding = new Thickness(12, 8),
                BackgroundColor = outgoing ? Configs.MainColors[0] : Color.FromHex("#E5E5EA"),
                HorizontalOptions = outgoing ? LayoutOptions.End : LayoutOptions.Start,
                Content = content
            };

            // Attachments open in the system viewer.
            if (kind != MessageKind.Text)
            {
                // File is read from BindingContext when the tap happens, not when the cell is
                // built, so a reused cell opens its current message. A null context or a blank
                // File does nothing. Spaces are percent-encoded before the Uri is built.
                var tap = new TapGestureRecognizer();
                tap.Tapped += (sender, e) =>
                {
                    var file = (BindingContext as global::Prometheus.Core.Entities.Messaggio)?.File;
                    if (!string.IsNullOrWhiteSpace(file))
                        Device.OpenUri(new Uri(file.Replace(" ", "%20")));
                };
                bubble.GestureRecognizers.Add(tap);
            }

            // The 60-unit padding goes on the side away from the sender, which keeps every bubble
            // short of the far edge. Outgoing bubbles get it on the left, incoming ones on the
            // right.
            View = new ContentView
            {
                Padding = outgoing ? new Thickness(60, 4, 10, 4) : new Thickness(10, 4, 60, 4),
                Rotation = 180,
                Content = bubble
            };
        }
    }

    /// <summary>
    /// Each subclass has a parameterless constructor, so a DataTemplate can create it from its type
    /// alone.
    /// </summary>
    public class IncomingViewCell : MessageCell { public IncomingViewCell() : base(false, MessageKind.Text) { } }
    public class OutgoingViewCell : MessageCell { public OutgoingViewCell() : base(true, MessageKind.Text) { } }
    public class IncomingImageCell : MessageCell { public IncomingImageCell() : base(false, MessageKind.Image) { } }
    public class OutgoingImageCell : MessageCell { public OutgoingImageCell() : base(true, MessageKind.Image) { } }
    public class IncomingAudioCell : MessageCell { public IncomingAudioCell() : base(false, MessageKind.Audio) { } }
    public class OutgoingAudioCell : MessageCell { public OutgoingAudioCell() : base(true, MessageKind.Audio) { } }
    public class IncomingMediaCell : MessageCell { public IncomingMediaCell() : base(false, MessageKind.Media) { } }
    public class OutgoingMediaCell : MessageCell { public OutgoingMediaCell() : base(true, MessageKind.Media) { } }

    /// <summary>
    /// A notice from the system, centred and grey.
    /// </summary>
    public class DisclaimerViewCell : ViewCell
    {
        public DisclaimerViewCell()
        {
            var label = new Label { FontSize = 12, TextColor = Color.Gray, HorizontalTextAlignment = TextAlignment.Center };
            label.SetBinding(Label.TextProperty, "Testo");
            // This row is turned 180 degrees, like the bubbles, so it reads upright inside the
            // turned list.
            View = new ContentView { Padding = new Thickness(30, 8), Rotation = 180, Content = label };
        }
    }

    /// <summary>
    /// Placeholder row shown while a list loads its next page.
    /// </summary>
    public class LoaderCell : ViewCell
    {
        public LoaderCell()
        {
            // The spinner runs as soon as the cell is created, because IsRunning is set once and
            // nothing binds to it.
            View = new ContentView
            {
                Padding = 15,
                Content = new ActivityIndicator { IsRunning = true, Color = Color.Gray, HorizontalOptions = LayoutOptions.Center }
            };
        }
    }
}
