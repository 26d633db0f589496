// Stand-in of Syncfusion's SfChat: messages listed as labels, suggestions as buttons, a typing line, and an entry with a Send button.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Syncfusion.SfChat.XForms;
using Syncfusion.XForms.Graphics;
using Xamarin.Forms;

namespace Syncfusion.XForms.Chat
{
    /// <summary>
    /// Messages show here as plain text labels and suggestions as buttons, with no bubbles, avatars
    /// or timestamps, unlike Syncfusion's SfChat, which draws each message in a bubble with its
    /// author's avatar and time.
    /// </summary>
    public class SfChat : ContentView
    {
        public static readonly BindableProperty MessagesProperty = BindableProperty.Create(nameof(Messages), typeof(IList), typeof(SfChat), null, propertyChanged: (b, o, n) => ((SfChat)b).OnMessagesChanged((IList)o, (IList)n));

        public static readonly BindableProperty SuggestionsProperty = BindableProperty.Create(nameof(Suggestions), typeof(ChatSuggestions), typeof(SfChat), null, propertyChanged: (b, o, n) => ((SfChat)b).Refresh());

        public static readonly BindableProperty TypingIndicatorProperty = BindableProperty.Create(nameof(TypingIndicator), typeof(ChatTypingIndicator), typeof(SfChat), null, propertyChanged: (b, o, n) => ((SfChat)b).Refresh());

        public static readonly BindableProperty ShowTypingIndicatorProperty = BindableProperty.Create(nameof(ShowTypingIndicator), typeof(bool), typeof(SfChat), false, propertyChanged: (b, o, n) => ((SfChat)b).Refresh());

        public static readonly BindableProperty CurrentUserProperty = BindableProperty.Create(nameof(CurrentUser), typeof(Author), typeof(SfChat), null, propertyChanged: (b, o, n) => ((SfChat)b).Refresh());

        /// <summary>
        /// Stored but never read in this stub; in Syncfusion's SfChat it shows the current user's
        /// avatar next to outgoing messages.
        /// </summary>
        public static readonly BindableProperty ShowOutgoingMessageAvatarProperty = BindableProperty.Create(nameof(ShowOutgoingMessageAvatar), typeof(bool), typeof(SfChat), false);

        readonly StackLayout _messages = new StackLayout();
        readonly Label _typing = new Label { IsVisible = false };
        readonly StackLayout _suggestions = new StackLayout();
        readonly Entry _entry = new Entry { Placeholder = "Type a message..." };
        ChatSuggestions _hiddenSuggestions;

        public SfChat()
        {
            var send = new Button { Text = "Send" };
            send.SetDynamicResource(Button.BackgroundColorProperty, ThemeColors.PrimaryColorKey);
            send.Clicked += (s, e) => Send(_entry.Text);
            _entry.Completed += (s, e) => Send(_entry.Text);
            _entry.HorizontalOptions = LayoutOptions.FillAndExpand;

            Content = new StackLayout
            {
                Children =
                {
                    new ScrollView { Content = _messages, VerticalOptions = LayoutOptions.FillAndExpand },
                    _typing,
                    _suggestions,
                    new StackLayout { Orientation = StackOrientation.Horizontal, Children = { _entry, send } }
                }
            };
        }

        /// <summary>
        /// Raised when the user sends a message (typed or a chosen suggestion), just after it is added to
        /// Messages; a handler that sets Handled takes it out again.
        /// </summary>
        public event EventHandler<SendMessageEventArgs> SendMessage;

        public event EventHandler<SuggestionItemSelectedEventArgs> SuggestionItemSelected;

        public IList Messages
        {
            get { return (IList)GetValue(MessagesProperty); }
            set { SetValue(MessagesProperty, value); }
        }

        public ChatSuggestions Suggestions
        {
            get { return (ChatSuggestions)GetValue(SuggestionsProperty); }
            set { SetValue(SuggestionsProperty, value); }
        }

        public ChatTypingIndicator TypingIndicator
        {
            get { return (ChatTypingIndicator)GetValue(TypingIndicatorProperty); }
            set { SetValue(TypingIndicatorProperty, value); }
        }

        public bool ShowTypingIndicator
        {
            get { return (bool)GetValue(ShowTypingIndicatorProperty); }
            set { SetValue(ShowTypingIndicatorProperty, value); }
        }

        public Author CurrentUser
        {
            get { return (Author)GetValue(CurrentUserProperty); }
            set { SetValue(CurrentUserProperty, value); }
        }

        public bool ShowOutgoingMessageAvatar
        {
            get { return (bool)GetValue(ShowOutgoingMessageAvatarProperty); }
            set { SetValue(ShowOutgoingMessageAvatarProperty, value); }
        }

        void OnMessagesChanged(IList oldMessages, IList newMessages)
        {
            if (oldMessages is INotifyCollectionChanged oldNotify)
                oldNotify.CollectionChanged -= Messages_CollectionChanged;
            if (newMessages is INotifyCollectionChanged newNotify)
                newNotify.CollectionChanged += Messages_CollectionChanged;
            Refresh();
        }

        void Messages_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// Shows one label per message, the typing line while it is on, and the chat's suggestions
        /// (or else those of the last message) unless a selection hid them.
        /// </summary>
        void Refresh()
        {
            _messages.Children.Clear();
            var messages = Messages?.Cast<object>().ToList();
            if (messages != null)
            {
                foreach (var message in messages)
                    _messages.Children.Add(new Label { Text = MessageText.Line(message, CurrentUser) });
            }

            var indicator = TypingIndicator;
            _typing.IsVisible = ShowTypingIndicator && indicator != null;
            if (indicator != null)
                _typing.Text = indicator.Text ?? string.Join(", ", indicator.Authors.Select(a => a.Name)) + " is typing...";

            _suggestions.Children.Clear();
            var suggestions = Suggestions ?? (messages?.LastOrDefault() as TextMessage)?.Suggestions;
            if (suggestions?.Items == null || suggestions == _hiddenSuggestions)
                return;
            _suggestions.Orientation = suggestions.Orientation == SuggestionsOrientation.Horizontal ? StackOrientation.Horizontal : StackOrientation.Vertical;
            foreach (var item in suggestions.Items.ToList())
            {
                var button = new Button { Text = item.Text };
                button.Clicked += (s, e) => SelectSuggestion(suggestions, item);
                _suggestions.Children.Add(button);
            }
        }

        void SelectSuggestion(ChatSuggestions suggestions, ISuggestion item)
        {
            var args = new SuggestionItemSelectedEventArgs { SelectedItem = item };
            SuggestionItemSelected?.Invoke(this, args);
            if (args.HideAfterSelection)
                _hiddenSuggestions = suggestions;
            Send(item.Text);
        }

        void Send(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return;
            _entry.Text = string.Empty;
            var message = new TextMessage { Author = CurrentUser, Text = text.Trim(), DateTime = DateTime.Now };
            if (Messages == null)
                Messages = new ObservableCollection<object>();
            var messages = Messages;
            // The message is added before SendMessage is raised and taken out again when a handler
            // sets Handled, so a collection listener sees an Add followed by a Remove; in
            // Syncfusion's SfChat a handled message is not added at all.
            messages.Add(message);
            RefreshUnlessNotified(messages);
            var args = new SendMessageEventArgs { Message = message };
            SendMessage?.Invoke(this, args);
            if (args.Handled)
            {
                messages.Remove(message);
                RefreshUnlessNotified(messages);
            }
        }

        void RefreshUnlessNotified(IList messages)
        {
            if (!(messages is INotifyCollectionChanged))
                Refresh();
        }
    }
}

namespace Syncfusion.SfChat.XForms
{
    using Syncfusion.XForms.Chat;

    /// <summary>
    /// How a message reads on the screen: "You: text" for the current user's, "Name: text" for others'.
    /// </summary>
    static class MessageText
    {
        internal static string Line(object message, Author currentUser)
        {
            if (!(message is TextMessage text))
                return message?.ToString();
            string who = text.Author != null && text.Author == currentUser ? "You" : text.Author?.Name;
            return string.IsNullOrEmpty(who) ? text.Text : who + ": " + text.Text;
        }
    }
}

namespace Syncfusion.XForms.Graphics
{
    /// <summary>
    /// Resource keys of the theme dictionary that the chat's colours follow.
    /// </summary>
    static class ThemeColors
    {
        internal const string PrimaryColorKey = "SyncPrimaryColor";
    }
}
