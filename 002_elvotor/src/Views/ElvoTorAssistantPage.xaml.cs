/*
 * Runs a chat page where each sent message either opens a detail page for a strain from an earlier
 * reply or goes to a chat service. Replies can carry suggestion objects. These are kept in a list
 * that only grows and are shown as horizontal suggestion items. A message whose text equals a
 * stored suggestion name is matched locally and never reaches the service. The thread id from each
 * reply is sent back with the next message, which ties successive messages into one service
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Syncfusion.XForms.Chat;
using elvotor.Helpers;
using elvotor.Interfaces;
using elvotor.Model;
using elvotor.Resources;
using elvotor.ViewModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace elvotor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ElvoTorAssistantPage : ContentPage
    {
        /// <summary>
        /// Every suggestion object from any reply during this page's lifetime. Items are only ever
        /// appended, so names from older replies still open their strain page.
        /// </summary>
        private readonly List<SuggestionObject> _suggestionObjects;
        /// <summary>
        /// Resolved once per type through DependencyService and shared by all instances of the
        /// page.
        /// </summary>
        private static readonly IChatService _chatService = DependencyService.Get<IChatService>();
        private ElvoTorAssistantHelper AssistantHelper = new ElvoTorAssistantHelper();

        public int FallbackCount { get; set; }
        public bool PromptedUserForHelp { get; set; }
        public string ThreadId { get; set; }


        public ChatSuggestions Suggestions { get; set; }
        public ElvoTorAssistantViewModel AssistantViewModel { get; set; }

        public ElvoTorAssistantPage()
        {
            InitializeComponent();
            // The view model owns the message list, suggestions and typing indicator that the XAML
            // binds to.
            AssistantViewModel = new ElvoTorAssistantViewModel();
            BindingContext = AssistantViewModel;
            _suggestionObjects = new List<SuggestionObject>();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // If this is the first time a user has loaded chat, show a message.
            if (!Application.Current.Properties.ContainsKey(Constants.AppChatbotSeen))
            {
                // Awaiting the alert means the seen flag below is stored only after the user
                // dismisses it.
                await Application.Current.MainPage.DisplayAlert(AppResources.FirstOpenChatMessageTitleText, AppResources.FirstOpenChatMessageDescriptionText, AppResources.OkText);
                Application.Current.Properties[Constants.AppChatbotSeen] = true;
            }

        }

        private async void sfChat_SendMessage(object sender, SendMessageEventArgs e)
        {
            if (_suggestionObjects?.Count > 0)
            {
                // Uses an exact, case-sensitive string comparison against stored names. If names
                // repeat, FirstOrDefault takes the earliest stored match. Each isvisible field
                // holds the string "true" or "false", and it is "false" when its source is null or
                // empty. For example, an empty flavors value gives flavorsisvisible "false".
                var strainModel =
                    _suggestionObjects?.Where(x => x.name.Equals(e.Message.Text))
                        .Select(strain => new StrainsModel
                        {
                            name2 = strain.name2,
                            conditions = strain.conditions,
                            conditionsisvisible = string.IsNullOrEmpty(strain.conditions) ? "false" : "true",
                            symptoms = strain.symptoms,
                            symptomsisvisible = string.IsNullOrEmpty(strain.symptoms) ? "false" : "true",
                            description1 = strain.description1,
                            description2 = strain.description2,
                            description3 = strain.description3,
                            description4 = strain.description4,
                            description5 = strain.description5,
                            description6 = strain.description6,
                            description7 = strain.description7,
                            description8 = strain.description8,
                            description9 = strain.description9,
                            descriptionsource = strain.descriptionsource,
                            effects = strain.effects,
                            effectsisvisible = string.IsNullOrEmpty(strain.effects) ? "false" : "true",
                            flavors = strain.flavors,
                            flavorsisvisible = string.IsNullOrEmpty(strain.flavors) ? "false" : "true",
                            generalInfo = strain.generalInfo,
                            image = strain.image,
                            seedinfo = strain.seedinfo,
                            Shortname = strain.name,
                            Shortnameraw = strain.name,
                            straininfo = strain.straininfo,
                            version = strain.version
                        })?.FirstOrDefault();
                if (strainModel != null)
                {
                    var strainTemplate = new StrainsTemplate();
                    strainTemplate.BindingContext = strainModel;
                    // The analytics event is logged with name2, while the short name fields are
                    // both filled from the suggestion name.
                    AnalyticsHelper.LogEvent(Enum.AnalyticsOptions.StrainSelected, Enum.AnalyticsOptions.ElvoTorAssistantPage, strainModel.name2);
                    await Navigation.PushAsync(strainTemplate);

                    // If the last message in the chat is the query, remove it.
                    if (AssistantViewModel.Messages.Last().Equals(e.Message))
                    {
                        AssistantViewModel.Messages.Remove(AssistantViewModel.Messages.Last());
                    }

                    // Returning here skips the delay, the typing indicator and the service call
                    // for matched suggestions.
                    return;
                }
            }

            await Task.Delay(500); // Artifically slow down response to emulate natural delay.
            // Stays visible until the end of this method, whether or not a reply arrives.
            AssistantViewModel.ShowTypingIndicator = true;

            StrainChatResponse response = null;
            try
            {
                // A null ThreadId is sent as an empty string. That happens on the first message of
                // a page and after any failed call.
                response = await _chatService.SendMessage(e.Message.Text, ThreadId ?? "");
            }
            catch (Exception)
            {
                // Unreachable service: no reply, as for a failed request.
            }
            // Overwritten on every call. If the call failed, response is null and ThreadId resets
            // to null, so the next message starts with an empty thread id.
            ThreadId = response?.threadId;
            // A new, empty ChatSuggestions object is created on every call. If the reply has no
            // suggestion objects, this empty one is still passed with the reply message. The view
            // model's Suggestions property is left as it was.
            Suggestions = new ChatSuggestions();

            if (response?.suggestionObjects?.Any() == true)
            {
                // Appended before the chips are built, so selecting any chip from this reply later
                // finds a match in the branch above.
                _suggestionObjects.AddRange(response.suggestionObjects);
                var options = new ObservableCollection<ISuggestion>();
                foreach (var option in response.suggestionObjects)
                {
                    options.Add(new Suggestion { Text = option.name });
                }

                Suggestions.Items = options;
                Suggestions.Orientation = SuggestionsOrientation.Horizontal;
                AssistantViewModel.Suggestions = Suggestions;
            }

            // With no response, no reply message is added and only the typing indicator is
            // cleared.
            if (response != null)
            {
                AssistantViewModel.AddResponseMessage(response.responseText, Suggestions);
            }
            AssistantViewModel.ShowTypingIndicator = false;
        }

        /// <summary>
        /// Opens the platform email composer with a fixed recipient and subject and the given body.
        /// FeatureNotSupportedException gets its own alert, and any other exception gets a generic
        /// retry alert instead of propagating.
        /// </summary>
        public async Task SendEmail(string body)
        {
            var recipients = new List<string>() { "support@mail.example" };

            try
            {
                var message = new EmailMessage
                {
                    Subject = "ElvoTor AI Question",
                    Body = body,
                    To = recipients
                };
                await Email.ComposeAsync(message);
            }
            catch (FeatureNotSupportedException)
            {
                // Email is not supported on this device
                await DisplayAlert("Email Not Supported", "Email is not supported on your device.",
                    "Ok");
            }
            catch (Exception error)
            {
                // Some other exception occurred
                await DisplayAlert("Oops!", "There was an issue when attempting to initiate an email. Please try again later.",
                    "Ok");
            }
        }

        protected override async void OnDisappearing()
        {
            base.OnDisappearing();
        }
        private void sfChat_SuggestionItemSelected(object sender, SuggestionItemSelectedEventArgs e)
        {
            // Prevent the chat from removing the suggestions after selecting a suggestion.
            e.HideAfterSelection = false;
        }
    }
}
