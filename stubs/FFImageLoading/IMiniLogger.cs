// Stand-in of FFImageLoading's IMiniLogger: where the image service sends its log messages.
using System;

namespace FFImageLoading.Helpers
{
    public interface IMiniLogger
    {
        void Debug(string message);

        void Error(string errorMessage);

        void Error(string errorMessage, Exception ex);
    }
}
