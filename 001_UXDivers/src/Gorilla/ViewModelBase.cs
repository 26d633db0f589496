/*
 * Base of the player's view models: property change notification, and what the app connector
 * gives every page (title, version) plus the environment info of the platform.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using DefaultAppConnector;
using Xamarin.Forms;

namespace UXDivers.Gorilla
{
    internal abstract class ViewModelBase : INotifyPropertyChanged
    {
        IEnvironmentInfo _environmentInfo;

        protected ViewModelBase(Func<Images, ImageSource> imageResolver, string applicationTitle, string version, Color? navigationBarColor)
        {
            ApplicationTitle = applicationTitle;
            Version = version;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Title given by the app connector; null to use the player's own.
        /// </summary>
        public string ApplicationTitle { get; private set; }

        public string Version { get; private set; }

        /// <summary>
        /// The platform's IEnvironmentInfo; null when the platform registered none.
        /// </summary>
        public IEnvironmentInfo EnvironmentInfo
        {
            get
            {
                if (_environmentInfo == null)
                {
                    _environmentInfo = DependencyService.Get<IEnvironmentInfo>();
                }
                return _environmentInfo;
            }
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
