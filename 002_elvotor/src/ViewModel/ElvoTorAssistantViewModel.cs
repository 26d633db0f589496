/*
 * Holds the chat state behind an SfChat view: the message list, the current author and a typing
 * indicator. The constructor chooses the current user by comparing the helper's UID with the
 * assistant UID, then starts the greeting and builds the indicator. Replies are appended through
 * AddResponseMessage, and because the collection is observable, each addition refreshes the chat.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Syncfusion.XForms.Chat;
using elvotor.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace elvotor.ViewModel
{
    /// <summary>
    /// View model of the assistant chat.
    /// </summary>
    public class ElvoTorAssistantViewModel : INotifyPropertyChanged
    {
        #region Fields
        /// <summary>
        /// One assistant author is shared by the greeting, the typing indicator and every reply, so
        /// they all show the same name and avatar.
        /// </summary>
        ElvoTorAssistantHelper AssistantHelper = new ElvoTorAssistantHelper();
        Author AssistantAuthor = new Author() { Name = "ElvoTor AI", Avatar = "elvotoricon.png"}; // image
        Author UserAuthor = new Author() { Avatar = "useravatar.png" };
        #endregion

        #region Public Properties

        ObservableCollection<object> messages;
        ChatSuggestions suggestions;
        Author currentUser;
        ChatTypingIndicator typingIndicator;
        /// <summary>
        /// Setting this lowercase property directly stores the flag without raising
        /// PropertyChanged, so bindings only see changes made through ShowTypingIndicator.
        /// </summary>
        public bool showTypingIndicator
        {
            get;
            set;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Creates instance of class <see cref="ElvoTorAssistantViewModel" />.
        /// </summary>
        public ElvoTorAssistantViewModel()
        {
            this.messages = new ObservableCollection<object>();

            // currentUser has to be set before GenerateMessages runs, because the greeting reads
            // it.
            if (AssistantHelper.UID != Constants.AssistantUID)
                currentUser = UserAuthor;
            else
                currentUser = AssistantAuthor;

            // This call is not awaited, so the method returns at its first await and the greeting
            // may be added after the constructor has finished.
            GenerateMessages();

            this.TypingIndicator = new ChatTypingIndicator();
            this.TypingIndicator.Authors.Add(AssistantAuthor);
            this.TypingIndicator.AvatarViewType = AvatarViewType.Image;
            this.TypingIndicator.Text = "ElvoTor AI is typing...";
            this.ShowTypingIndicator = false;
        }

        public ChatTypingIndicator TypingIndicator
        {
            get { return typingIndicator; }
            private set 
            {
                typingIndicator = value;
                this.RaisePropertyChanged("TypingIndicator");
            }
        }

        public bool ShowTypingIndicator
        {
            get { return showTypingIndicator; }
            set 
            {
                showTypingIndicator = value; 
                this.RaisePropertyChanged("ShowTypingIndicator");
            }
        }

        /// <summary>
        /// Gets or sets a set of messages to be loaded into chat control.
        /// </summary>
        public ObservableCollection<object> Messages
        {
            get { return messages; }
            // Only the CurrentUser, TypingIndicator and ShowTypingIndicator setters raise
            // PropertyChanged, so replacing Messages or Suggestions does not notify.
            set {  messages = value; }
        }

        public ChatSuggestions Suggestions 
        {
            get { return suggestions; }
            set { suggestions = value; }
        }

        public Author CurrentUser
        {
            get { return currentUser; }
            set 
            { 
                currentUser = value;
                this.RaisePropertyChanged("CurrentUser");
            }
        }
        #endregion

        #region Private Methods

        public event PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged(string propName)
        {
            // When no handler is subscribed, the event is not raised.
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        private async void GenerateMessages()
        {
            await LoadingManager.IsLoading(true);

            Author author;
            // When the UIDs match, the constructor has already set currentUser to AssistantAuthor,
            // so both branches pick the assistant author unless CurrentUser changes during the
            // loading await.
            if (AssistantHelper.UID == Constants.AssistantUID)
                author = currentUser;
            else
                author = AssistantAuthor;

            this.messages.Add(new TextMessage()
            {
                Author = author,
                Text = "Hi! How can I help you?",
            });

            await LoadingManager.IsLoading(false);
        }

        public void AddResponseMessage(string message, ChatSuggestions suggestions)
        {
            // Replies are always attributed to the assistant and stamped with local time, and the
            // suggestions passed in attach to this message only, leaving the Suggestions property
            // unchanged.
            this.messages.Add(new TextMessage()
            {
                Author = AssistantAuthor,
                Text = message,
                DateTime = DateTime.Now,
                Suggestions = suggestions
            });
        }
        #endregion
    }
}
