/*
 * Backs the error page: the message and the exception that the app connector's PresentErrorPage
 * received. With no message, the exception's own message is shown as the message.
 */
using System;
using Xamarin.Forms;

namespace UXDivers.Gorilla
{
    internal class ErrorPageViewModel : ViewModelBase
    {
        readonly string _message;
        readonly Exception _exception;

        public ErrorPageViewModel(string message, Exception exception, Func<DefaultAppConnector.Images, ImageSource> imageResolver, string applicationTitle, string version, Color? navigationBarColor) :
        base(imageResolver, applicationTitle, version, navigationBarColor)
        {
            _message = message;
            _exception = exception;
        }

        public string Title
        {
            get { return SR.ErrorDialogTitle; }
        }

        public string Message
        {
            get { return _message ?? _exception?.Message; }
        }

        public bool HasException
        {
            get { return _exception != null; }
        }

        public string ExceptionMessage
        {
            get { return _exception == null ? null : String.Format("{0}: {1}", _exception.GetType().FullName, _exception.Message); }
        }

        public string StackTrace
        {
            get { return _exception?.StackTrace; }
        }
    }
}
