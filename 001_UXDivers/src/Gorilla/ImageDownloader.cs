/*
 * A behavior that loads a picture into any visual element whose ImageName attached property is
 * set. An absolute URI is used as given; any other name becomes a preview-server path built from
 * platform, screen density, project and name. The picture is loaded through FFImageLoading with a
 * disk cache. On success, the file path is written by reflection into the property named by
 * ImagePropertyName; on failure, a fallback image and a fixed background colour are shown.
 * Per-element state lives in attached properties, and the services are static and resolved lazily.
 */
using System;
using System.Reflection;
using Xamarin.Forms;
using System.ComponentModel;
using FFImageLoading;
using FFImageLoading.Cache;
using FFImageLoading.Work;
using FFImageLoading.Helpers;
using System.Net.Http;
using System.Threading.Tasks;

namespace UXDivers.Gorilla
{
	public class ImageDownloader : Behavior<VisualElement>
	{
		private static IEnvironmentInfo _Host;
		/// <summary>
		/// If no implementation is registered, this logs an error and returns null. Because the
		/// field stays null, every later access tries to resolve it again.
		/// </summary>
		static IEnvironmentInfo Host
		{
			get
			{
				if (_Host == null)
				{
					_Host = DependencyService.Get<IEnvironmentInfo>();
					if (_Host == null)
					{
						Logger.LogError(SR.MissingDependencyService, typeof(IEnvironmentInfo).Name);
					}
				}

				return _Host;
			}
		}

		private static IErrorImage _ErrorImage;
		private static Task _ErrorImageInitialization;
		static IErrorImage ErrorImage
		{
			get
			{
				if (_ErrorImage == null)
				{
					_ErrorImage = DependencyService.Get<IErrorImage>();
					if (_ErrorImage == null)
					{
						Logger.LogError(SR.MissingDependencyService, typeof(IErrorImage).Name);
					}
					else
					{
						// Initialization is started without waiting and runs only on the first
						// successful resolution; the path is used once it has finished.
						_ErrorImageInitialization = _ErrorImage.Initialize();
						_ErrorImageInitialization.Forget("Initializing error image.");
					}
				}

				return _ErrorImage;
			}
		}

		private static IImageService _ImageService;
		/// <summary>
		/// Configured once, when first resolved: transparency is kept, library log messages are
		/// sent to Logger, and HTTP goes through NoCacheMessageHandler. Disk caching is chosen
		/// separately on each request.
		/// </summary>
		internal static IImageService ImageService
		{
			get
			{
				if (_ImageService == null)
				{
					IImageServiceLocator locator = DependencyService.Get<IImageServiceLocator>();
					if (locator == null)
					{
						Logger.LogError(SR.MissingDependencyService, typeof(IImageServiceLocator).Name);
					}
					else
					{
						_ImageService = locator.Service;
						var config = new FFImageLoading.Config.Configuration()
						{
							LoadWithTransparencyChannel = true,
							Logger = new LoggerIntegration(),
							HttpClient = new HttpClient(new NoCacheMessageHandler())
						};

						_ImageService.Initialize(config);
					}
				}

				return _ImageService;
			}
		}

		protected override void OnAttachedTo(VisualElement bindable)
		{
			base.OnAttachedTo(bindable);

			// The first load runs before the change handler is attached, so setting ImageName
			// later triggers a reload.
			SetupLoading(bindable);
			bindable.PropertyChanged += ImageHolder_PropertyChanged;
			InitPageMonitor(bindable);
		}

		protected override void OnDetachingFrom(VisualElement bindable)
		{
			base.OnDetachingFrom(bindable);
			bindable.PropertyChanged -= ImageHolder_PropertyChanged;
			CheckAndDettachMonitor(bindable);
		}

		/// <summary>
		/// Being static, this handler is the same delegate for every element, so OnDetachingFrom
		/// can remove it. Only a change to ImageName causes a reload.
		/// </summary>
		static void ImageHolder_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			VisualElement ve = sender as VisualElement;
			if (ve != null && e.PropertyName == ImageProperties.ImageNameProperty.PropertyName)
			{
				SetupLoading(ve);
			}
		}

		/// <summary>
		/// The last-loaded name is recorded when the request starts, not when it succeeds.
		/// ShowErrorImage clears it, so a failed name can be requested again.
		/// </summary>
		static void SetupLoading(VisualElement imageHolder)
		{
			string imageName;
			string imageUrl = ResolveImage(imageHolder, out imageName);
			if (imageUrl == null)
			{
				ImageProperties.CancelAnyActiveDownloadTaskFor(imageHolder);
				ShowErrorImage(imageHolder);
				return;
			}

			Logger.LogVerbose("[Img] Requesting image {0} download with uri {1}.", imageName, imageUrl);
			// Names are compared, not URLs, so a change of project or density alone does not
			// reload while the name stays the same.
			if (imageName == ImageProperties.GetLastLoadedImageName(imageHolder))
			{
				Logger.LogVerbose("[Img] Image {0} is the last downloaded image ({1}).", imageName, imageUrl);
				return;
			}

			// Cancelling the earlier request stops a slower, older download from overwriting the
			// newer one.
			ImageProperties.CancelAnyActiveDownloadTaskFor(imageHolder);

			var req = ImageService
				.LoadUrl(imageUrl)
				.WithCache(CacheType.Disk);

			req.Success((info, res) => ProcessOnSuccess(imageHolder, info, res));
			req.Error((ex) => ProcessOnError(imageHolder, ex));
			req.Finish((sw) => ProcessOnFinish(imageHolder, sw));

			var task = ImageService.LoadNow(req);
			ImageProperties.SetActiveDownloadTask(imageHolder, task);
			ImageProperties.SetLastLoadedImageName(imageHolder, imageName);
		}

		static void ProcessOnSuccess(VisualElement imageHolder, ImageInformation info, LoadingResult result)
		{
			if (Logger.LogLevel == LogLevel.Verbose)
			{
				string imageName = ImageProperties.GetImageName(imageHolder);
				Logger.LogVerbose("[Img] Image '{0}' successfully downloaded.", imageName);
			}
			// The success and error callbacks change UI properties only through
			// Device.BeginInvokeOnMainThread.
			Device.BeginInvokeOnMainThread(() => ShowImage(imageHolder, info.FilePath));
		}

		static void ProcessOnError(VisualElement imageHolder, Exception ex)
		{
			if (Logger.LogLevel == LogLevel.Verbose)
			{
				string imageName = ImageProperties.GetImageName(imageHolder);
				Logger.LogError(ex, "[Img] Error ocurred downloading '{0}'.", imageName);
			}
			else {
				Logger.LogError(ex, "[Img] Failed to download image.");
			}
			Device.BeginInvokeOnMainThread(() => ShowErrorImage(imageHolder));
		}

		static void ProcessOnFinish(VisualElement imageHolder, IScheduledWork sw)
		{
			if (Logger.LogLevel == LogLevel.Verbose)
			{
				string imageName = ImageProperties.GetImageName(imageHolder);
				Logger.LogVerbose("[Img] Image '{0}' processing finished.", imageName);
			}
			// Clearing the task on finish means a later cancel finds nothing to cancel.
			ImageProperties.SetActiveDownloadTask(imageHolder, null);
		}

		static void ShowImage(VisualElement imageHolder, string path)
		{
			SetImageProperty(imageHolder, path);
			// The background colour is restored only when the fallback image had replaced it.
			if (ImageProperties.GetErrorOccurred(imageHolder))
			{
				ImageProperties.SetErrorOccurred(imageHolder, false);
				Image img = imageHolder as Image;
				if (img != null)
				{
					img.BackgroundColor = ImageProperties.GetOriginalBackgroundColor(imageHolder);
				}
			}
		}

		static void ShowErrorImage(VisualElement imageHolder)
		{
			// This guard stops repeated failures from overwriting the saved original background
			// with the fallback colour.
			if (!ImageProperties.GetErrorOccurred(imageHolder))
			{
				ImageProperties.SetErrorOccurred(imageHolder, true);
				ImageProperties.SetLastLoadedImageName(imageHolder, null);
				var errorImage = ErrorImage;
				_ErrorImageInitialization.ContinueWith(t => Device.BeginInvokeOnMainThread(() =>
				{
					// Skipped when a later load has succeeded meanwhile.
					if (ImageProperties.GetErrorOccurred(imageHolder))
						SetImageProperty(imageHolder, errorImage.GetErrorImagePath());
				}));
				Image img = imageHolder as Image;
				if (img != null)
				{
					ImageProperties.SetOriginalBackgroundColor(imageHolder, img.BackgroundColor);
					img.BackgroundColor = Color.FromHex("#F0EFEF");
				}
			}
		}

		/// <summary>
		/// ImageSource and FileImageSource properties get ImageSource.FromFile(path), and string
		/// properties get the path itself. Other types, missing properties and exceptions are
		/// logged and never thrown.
		/// </summary>
		static void SetImageProperty(VisualElement imageHolder, string filePath)
		{
			try
			{
				Type ivType = imageHolder.GetType();
				string imagePropertyName = ImageProperties.GetImagePropertyName(imageHolder);
				if (imagePropertyName == null)
				{
					Logger.LogError("Missing ImagePropertyName form image holder of type {0}.", ivType.FullName);
					return;
				}

				PropertyInfo piImageProperty = ivType.GetRuntimeProperty(imagePropertyName);

				if (piImageProperty == null)
				{
					Logger.LogError("Image holder target property {0} not found within type {1}.", imagePropertyName, ivType.FullName);
					return;
				}

				var imageType = piImageProperty.PropertyType;

				if (imageType == typeof(FileImageSource) || imageType == typeof(ImageSource))
				{
					piImageProperty.SetValue(imageHolder, ImageSource.FromFile(filePath));
				}
				else if (imageType == typeof(string))
				{
					piImageProperty.SetValue(imageHolder, filePath);
				}
				else
				{
					Logger.LogError("Unsupported image holder property type {0} found in property {1} of type {2}.", imageType.FullName, imagePropertyName, ivType.FullName);
				}
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "Error occurred while setting image on the image holder.");
			}
		}

		static void InitPageMonitor(VisualElement element)
		{
			if (ImageProperties.GetPageMonitor(element) == null)
			{
				ImageProperties.SetPageMonitor(element, new PageRemovalObserver(element));
			}
		}

		static void CheckAndDettachMonitor(VisualElement element)
		{
			var observer = ImageProperties.GetPageMonitor(element);
			if (observer != null)
			{
				observer.Dettach();
				ImageProperties.SetPageMonitor(element, null);
			}
		}

		static string ResolveImage(VisualElement imageHolder, out string imageName)
		{
			imageName = ImageProperties.GetImageName(imageHolder);
			if (imageName != null)
			{
				Uri imgUri;
				if (Uri.TryCreate(imageName, UriKind.Absolute, out imgUri))
				{
					return imageName;
				}

				string project = ImageProperties.GetImageProject(imageHolder);
				string screen = Host.PlatformImagePostfix;
				// A page icon always uses the HostResolution.High postfix instead of the device's
				// own.
				if (imageHolder is Page && ImageProperties.GetImagePropertyName(imageHolder) == nameof(Page.Icon))
				{
					screen = Host.GetPlatformImagePostfix(HostResolution.High);
					Logger.LogVerbose("Forcing @1x resolution for image {0}", imageName);
				}

				return BuildImage(Coordinator.Instance.BaseServerUri, imageName, project, Host.PlatformType.ToString(), screen);
			}

			return null;
		}

		static string BuildImage(Uri baseUri, string imageName, string project, string platform, string screen)
		{
			// Example: platform Android, postfix S, project P and name "my logo.png" give
			// "Android/S/P/my%20logo.png", resolved against BaseServerUri. The project is not
			// escaped, and a null project leaves an empty segment.
			string path = string.Format("{0}/{1}/{2}/{3}", Uri.EscapeDataString(platform), Uri.EscapeDataString(screen), project, Uri.EscapeDataString(imageName));
			return new Uri(baseUri, path).AbsoluteUri;
		}

		/// <summary>
		/// Sends FFImageLoading's debug messages to verbose logging and its errors to error
		/// logging.
		/// </summary>
		class LoggerIntegration : IMiniLogger
		{
			public void Debug(string message)
			{
				Logger.LogVerbose(message);
			}

			public void Error(string errorMessage)
			{
				Logger.LogError(errorMessage);
			}

			public void Error(string errorMessage, Exception ex)
			{
				Logger.LogError(ex, errorMessage);
			}
		}
	}
}
