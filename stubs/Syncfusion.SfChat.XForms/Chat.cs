// Stand-in of Syncfusion's chat model: authors, text messages, suggestions, the typing indicator and the chat's event arguments.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Syncfusion.XForms.Chat
{
    public class Author
    {
        public string Name { get; set; }

        public string Avatar { get; set; }
    }

    public class TextMessage
    {
        public Author Author { get; set; }

        public string Text { get; set; }

        public DateTime DateTime { get; set; }

        /// <summary>
        /// Suggestions offered under this message while it is the last one.
        /// </summary>
        public ChatSuggestions Suggestions { get; set; }
    }

    public interface ISuggestion
    {
        string Text { get; set; }
    }

    public class Suggestion : ISuggestion
    {
        public string Text { get; set; }
    }

    public enum SuggestionsOrientation
    {
        Horizontal,
        Vertical
    }

    public class ChatSuggestions
    {
        public IEnumerable<ISuggestion> Items { get; set; }

        public SuggestionsOrientation Orientation { get; set; }
    }

    public enum AvatarViewType
    {
        Image,
        Text
    }

    public class ChatTypingIndicator
    {
        public ObservableCollection<Author> Authors { get; } = new ObservableCollection<Author>();

        public AvatarViewType AvatarViewType { get; set; }

        public string Text { get; set; }
    }

    public class SendMessageEventArgs : EventArgs
    {
        public TextMessage Message { get; set; }

        /// <summary>
        /// Set by a handler to keep the message out of the chat's messages.
        /// </summary>
        public bool Handled { get; set; }
    }

    public class SuggestionItemSelectedEventArgs : EventArgs
    {
        public ISuggestion SelectedItem { get; set; }

        /// <summary>
        /// True (the default): the suggestions are hidden once one is chosen.
        /// </summary>
        public bool HideAfterSelection { get; set; } = true;
    }
}
