/*
 * Collects, while one target update is processed, what the user could do better: view models
 * without design-time data (reported by the server, or a page whose lists got no data), and
 * assemblies the page needs that the player cannot load (banned by the server, named by a failed
 * precondition, or by a XAML exception), for which the SDK is recommended. Once the page is shown,
 * Assist shows the recommendations that the preferences still ask for as notifications.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace UXDivers.Gorilla
{
    internal class FeatureDiscoveryHelper : IUsageRecommendations
    {
        static readonly Regex AssemblyInXmlns = new Regex(@"assembly=([\w\.\-]+)");

        readonly string[] _dataWarns;
        readonly List<string> _assemblies = new List<string>();
        Page _page;

        /// <param name="dataWarns">The view models (or properties) the server found without design-time data.</param>
        public FeatureDiscoveryHelper(string[] dataWarns)
        {
            _dataWarns = dataWarns ?? new string[0];
        }

        public void AddAssemblies(string[] assemblies)
        {
            if (assemblies != null)
            {
                foreach (var assembly in assemblies)
                    AddAssembly(assembly);
            }
        }

        public void AddAssembly(string assembly)
        {
            if (!String.IsNullOrEmpty(assembly) && !_assemblies.Contains(assembly))
                _assemblies.Add(assembly);
        }

        /// <summary>
        /// Looks through the exception and its inner ones for an assembly that could not be
        /// loaded: a missing file, or a XAML namespace naming an assembly.
        /// </summary>
        public void CheckException(Exception exception)
        {
            for (var ex = exception; ex != null; ex = ex.InnerException)
            {
                var fileNotFound = ex as FileNotFoundException;
                if (fileNotFound != null && fileNotFound.FileName != null)
                {
                    AddAssembly(new System.Reflection.AssemblyName(fileNotFound.FileName).Name);
                    continue;
                }
                if (ex is Xamarin.Forms.Xaml.XamlParseException && ex.Message != null)
                {
                    var match = AssemblyInXmlns.Match(ex.Message);
                    if (match.Success)
                        AddAssembly(match.Groups[1].Value);
                }
            }
        }

        /// <summary>
        /// Keeps the built page, so its lists can be checked for data once it is shown.
        /// </summary>
        public void CheckPageStructure(Page page)
        {
            _page = page;
        }

        public bool HasDesignTimeDataRecommendation
        {
            get { return _dataWarns.Length > 0 || (_page != null && _page.BindingContext == null && HasListWithoutItems(_page)); }
        }

        public bool HasSdkRecommendation
        {
            get { return _assemblies.Count > 0; }
        }

        public NotificationInfo GetDesignTimeDataRecommendation()
        {
            if (!HasDesignTimeDataRecommendation)
                return null;
            return new NotificationInfo
            {
                Type = NotificationType.DesignTimeData,
                IssueType = IssueType.Warnings,
                Title = SR.MissingDesignTimaDataSummary,
                Message = _dataWarns.Length > 0 ? String.Format("{0}: {1}", SR.DesignTimeDataRecommendationMissingPropertiesTitle, String.Join(", ", _dataWarns)) : SR.DesignTimeDataRecommendationMissingPropertiesTitle
            };
        }

        public NotificationInfo GetSDKRecommendation()
        {
            if (!HasSdkRecommendation)
                return null;
            return new NotificationInfo
            {
                Type = NotificationType.Sdk,
                IssueType = IssueType.Errors,
                Title = SR.TitleSDK,
                Message = String.Format("The page uses assemblies the player cannot load ({0}); use {1} to preview it.", String.Join(", ", _assemblies), SR.TitleSDK)
            };
        }

        /// <summary>
        /// Shows the recommendations the preferences ask for; the SDK one only when the player is
        /// not already running as the SDK.
        /// </summary>
        public async Task Assist(IAppConnector app)
        {
            var notifications = new List<NotificationInfo>();
            if (HasDesignTimeDataRecommendation && Preferences.WarnMissingSampleData)
                notifications.Add(GetDesignTimeDataRecommendation());
            if (HasSdkRecommendation && Preferences.WarnSdkNeeded)
            {
                var environment = DependencyService.Get<IEnvironmentInfo>();
                if (environment == null || !environment.IsSdk)
                    notifications.Add(GetSDKRecommendation());
            }
            if (notifications.Count == 0)
                return;
            var result = await app.DisplayNotifications(notifications.ToArray());
            Logger.LogVerbose("[Recommendations] Notifications dismissed ({0}).", result == null ? "none" : result.Mode.ToString());
        }

        static bool HasListWithoutItems(Element element)
        {
            var list = element as ItemsView<Cell>;
            if (list != null && list.ItemsSource == null)
                return true;
            var items = element as ItemsView;
            if (items != null && items.ItemsSource == null)
                return true;
            var controller = element as IElementController;
            return controller != null && controller.LogicalChildren.Any(HasListWithoutItems);
        }
    }
}
