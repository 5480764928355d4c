/*
 * Shows one member's community profile, built in code: a picture carousel, the name and the
 * presentation. A chat button is added unless the member is the current user. A null user gives an
 * empty page with no title.
 */
using Xamarin.Forms;
using Valsaria.UI.Pages;
using Valsaria.UI.Widgets;
using UserEntity = Prometheus.Core.Entities.User;

namespace Prometheus.FirstTheme.Community
{
    /// <summary>
    /// A member's community profile: pictures, name and presentation; another member can be
    /// contacted in a private chat.
    /// </summary>
    public class CommunityUserDetailPage : BaseContentPage
    {
        public CommunityUserDetailPage(UserEntity user)
        {
            Title = user?.nome_community;
            var stack = new StackLayout { Padding = 20, Spacing = 10 };
            if (user != null)
            {
                // Each carousel item binds BigPreview, so the items in UserPictures need that
                // property.
                var pictures = new Xamarin.Forms.CarouselView { HeightRequest = 300, ItemsSource = user.UserPictures };
                pictures.ItemTemplate = new DataTemplate(() =>
                {
                    var img = new Xamarin.Forms.Image { Aspect = Aspect.AspectFill };
                    img.SetBinding(Xamarin.Forms.Image.SourceProperty, "BigPreview");
                    return img;
                });
                stack.Children.Add(pictures);
                stack.Children.Add(new Label { Text = user.nome_community, FontSize = 20, FontAttributes = FontAttributes.Bold });
                stack.Children.Add(new Label { Text = user.presentazione_iscritto });

                var currentUser = Configs.GetCurrentUser();
                // The button is hidden only when the logged-in user's id equals the member's; with
                // nobody logged in it is still shown.
                if (currentUser == null || currentUser.id != user.id)
                {
                    var chatButton = new RoundButton { Text = FirstTheme.Resources.Strings.Get("ChatBtnText"), MainColor = Configs.MainColors[0] };
                    // A new chat is started with an empty chat id and the member's id as the last
                    // argument. The private chat list does the reverse, passing an existing chat
                    // id and "0".
                    chatButton.Clicked += (sender, e) => global::Prometheus.Navigation.ControllerPage.PushNewPage(
                        new global::Prometheus.Admin.Chat.BraviroChatWD.BraviroChatPageWD("api_chat_community_clienti.php", "", user.nome_community, user.id));
                    stack.Children.Add(chatButton);
                }
            }
            InnerContent = stack;
        }
    }
}
