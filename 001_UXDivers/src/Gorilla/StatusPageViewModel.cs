/*
 * Backs the status page: the coordinator's errors, then its warnings, each shown with its kind.
 * Solution and server scoped (general) issues are listed only while Preferences.ShowGeneralIssues
 * is on. The list is rebuilt when issues arrive, the target changes or that preference changes,
 * until the page disappears. Selecting an issue shows its message in an alert. Back is offered
 * only when the page was opened by the user.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;
using DefaultAppConnector;

namespace UXDivers.Gorilla
{
    internal class StatusPageViewModel : ViewModelBase
    {
        readonly Command _backCommand;
        readonly DialogHelper _dialogHelper;
        /// <summary>
        /// Replaced as a whole on every refresh rather than changed in place. Bindings therefore
        /// only see new contents when "Issues" is raised.
        /// </summary>
        List<IssueItem> _issues;

        public StatusPageViewModel(Page page, Action back, Func<Images, ImageSource> imageResolver, string applicationTitle, string version, Color? navigationBarColor) :
        base(imageResolver, applicationTitle, version, navigationBarColor)
        {
            // CanExecute is false when no back action was given, which disables the back button.
            // The action never changes, so CanExecute never needs to be re-evaluated.
            _backCommand = new Command(() => back(), () => back != null);
            _dialogHelper = new DialogHelper(page);
            _issues = BuildIssues();

            // Each subscription here is removed in Page_Disappearing, which detaches the same
            // handler delegates.
            Coordinator.Instance.ProcessingIssuesOccurred += IssuesChangedHandler;
            Coordinator.Instance.TargetChanged += IssuesChangedHandler;
            Preferences.PropertyChanged += PreferencesChangedHandler;
            page.Disappearing += Page_Disappearing;
        }

        public string Title
        {
            get { return String.Format(SR.StatusPageTitleWithVersion, Version); }
        }

        public string Summary
        {
            // Counts come from the filtered list, so hidden general issues are not counted. For
            // example, with 3 errors, one of them general, and ShowGeneralIssues off, the error
            // count shown is 2.
            get { return String.Format("{0}: {1}  {2}: {3}", SR.StatusErrorTitle, CountOf(SR.StatusErrorTitle), SR.StatusWarningTitle, CountOf(SR.StatusWarningTitle)); }
        }

        public List<IssueItem> Issues
        {
            get { return _issues; }
        }

        public Command BackCommand
        {
            get { return _backCommand; }
        }

        public IssueItem SelectedIssue
        {
            // The getter always returns null, so a selection never sticks.
            get { return null; }
            set
            {
                if (value != null)
                {
                    // Falls back to the summary when the issue has no message. The alert is not
                    // awaited, and Forget logs it if it faults.
                    _dialogHelper.DisplayAlert(value.Summary, value.Message ?? value.Summary).Forget();
                }
                // Raising the change makes a bound list read the null back and clear its
                // selection, so the same issue can be tapped again.
                RaisePropertyChanged("SelectedIssue");
            }
        }

        int CountOf(string kind)
        {
            return _issues.FindAll(i => i.Kind == kind).Count;
        }

        static List<IssueItem> BuildIssues()
        {
            var showGeneral = Preferences.ShowGeneralIssues;
            var result = new List<IssueItem>();
            // Iterates over ToArray copies. Errors come first, then warnings, each group in the
            // coordinator's order.
            foreach (var issue in Coordinator.Instance.Errors.ToArray())
            {
                // An issue is skipped only when its scope is general and the preference is off.
                if (showGeneral || !Coordinator.IsGeneralScope(issue.scope))
                    result.Add(new IssueItem(SR.StatusErrorTitle, issue));
            }
            foreach (var issue in Coordinator.Instance.Warnings.ToArray())
            {
                if (showGeneral || !Coordinator.IsGeneralScope(issue.scope))
                    result.Add(new IssueItem(SR.StatusWarningTitle, issue));
            }
            return result;
        }

        void Refresh()
        {
            _issues = BuildIssues();
            RaisePropertyChanged("Issues");
            RaisePropertyChanged("Summary");
        }

        void IssuesChangedHandler(object sender, EventArgs e)
        {
            // Refresh is posted to the main thread, so the list and summary change notifications
            // are raised there.
            Device.BeginInvokeOnMainThread(Refresh);
        }

        void PreferencesChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            // Changes to any other preference leave the list as it is.
            if (e.PropertyName == Preferences.ShowGeneralIssuesPropertyName)
                Device.BeginInvokeOnMainThread(Refresh);
        }

        /// <summary>
        /// Removes this handler and the event subscriptions made in the constructor, so
        /// Coordinator.Instance and Preferences stop referencing this view model. From then on the
        /// list no longer refreshes.
        /// </summary>
        void Page_Disappearing(object sender, EventArgs e)
        {
            ((Page)sender).Disappearing -= Page_Disappearing;
            Coordinator.Instance.ProcessingIssuesOccurred -= IssuesChangedHandler;
            Coordinator.Instance.TargetChanged -= IssuesChangedHandler;
            Preferences.PropertyChanged -= PreferencesChangedHandler;
        }

        /// <summary>
        /// One line of the list: the kind (error or validation title) and the issue's texts.
        /// </summary>
        internal class IssueItem
        {
            /// <summary>
            /// Copies the issue's texts when the list is built, so later changes to the issue do
            /// not show until the next refresh.
            /// </summary>
            public IssueItem(string kind, Issue issue)
            {
                Kind = kind;
                Summary = issue.summary;
                Message = issue.message;
            }

            public string Kind { get; private set; }

            public string Summary { get; private set; }

            public string Message { get; private set; }
        }
    }
}
