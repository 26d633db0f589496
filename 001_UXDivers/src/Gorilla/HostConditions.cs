/*
 * Declares host-side contracts: a UI-thread check, an error image provider with asynchronous
 * setup, access to an image service, and a typed key-value settings store.
 */
using System.Threading.Tasks;

namespace UXDivers.Gorilla
{
    public interface IUIThreadHelper
    {
        bool IsUIThread();
    }

    interface IErrorImage
    {
        string GetErrorImagePath();

        Task<bool> Initialize();
    }

    interface IImageServiceLocator
    {
        FFImageLoading.IImageService Service { get; }
    }

    public interface ISettings
    {
        T GetValueOrDefault<T>(string key, T defaultValue = default(T));

        bool AddOrUpdateValue<T>(string key, T value);

        void Remove(string key);
    }
}
