/*
 * Attached bindable properties that store all per-element state for image loading. The public
 * ones, ImageName, ImageProject and ImagePropertyName, are set on holders, for example from XAML.
 * The internal ones, active task, page monitor, error flag, saved background and last-loaded name,
 * are read and written only by ImageDownloader. They let one static behavior track many holders at
 * once.
 */
using System;
using FFImageLoading.Work;
using Xamarin.Forms;

namespace UXDivers.Gorilla
{
	public class ImageProperties
	{
		/// <summary>
		/// The change callback does nothing. Reloads come from ImageDownloader's PropertyChanged
		/// handler, which matches this property's name.
		/// </summary>
		public static readonly BindableProperty ImageNameProperty = BindableProperty.CreateAttached("ImageName", typeof(string), typeof(ImageProperties), null, propertyChanged: (imageHolder, oldValue, newValue) => { });

		public static string GetImageName(BindableObject bo)
		{
			return (string)bo.GetValue(ImageNameProperty);
		}
		public static void SetImageName(BindableObject bo, string value)
		{
			bo.SetValue(ImageNameProperty, value);
		}

		/// <summary>
		/// Inserted without escaping as the path segment between the screen postfix and the image
		/// name.
		/// </summary>
		public static readonly BindableProperty ImageProjectProperty = BindableProperty.CreateAttached("ImageProject", typeof(string), typeof(ImageProperties), null);

		public static string GetImageProject(BindableObject bo)
		{
			return (string)bo.GetValue(ImageProjectProperty);
		}
		public static void SetImageProject(BindableObject bo, string value)
		{
			bo.SetValue(ImageProjectProperty, value);
		}

		/// <summary>
		/// Names the CLR property on the holder that receives the picture; it is found by
		/// reflection at run time. Its type must be ImageSource, FileImageSource or string. On a
		/// Page, the value "Icon" selects the high-resolution postfix.
		/// </summary>
		public static readonly BindableProperty ImagePropertyNameProperty = BindableProperty.CreateAttached("ImagePropertyName", typeof(string), typeof(ImageProperties), null);

		public static string GetImagePropertyName(BindableObject bo)
		{
			return (string)bo.GetValue(ImagePropertyNameProperty);
		}
		public static void SetImagePropertyName(BindableObject bo, string value)
		{
			bo.SetValue(ImagePropertyNameProperty, value);
		}

		/// <summary>
		/// Holds the request started by LoadNow. It is cleared when the request finishes or is
		/// cancelled.
		/// </summary>
		internal static readonly BindableProperty ActiveDownloadTaskProperty = BindableProperty.CreateAttached("ActiveDownloadTask", typeof(IImageLoaderTask), typeof(ImageProperties), null);

		internal static IImageLoaderTask GetActiveDownloadTask(BindableObject bo)
		{
			return (IImageLoaderTask)bo.GetValue(ActiveDownloadTaskProperty);
		}
		internal static void SetActiveDownloadTask(BindableObject bo, IImageLoaderTask value)
		{
			bo.SetValue(ActiveDownloadTaskProperty, value);
		}

		/// <summary>
		/// Only an unfinished task is cancelled, but the stored task is cleared either way. Any
		/// exception is logged and not rethrown.
		/// </summary>
		internal static void CancelAnyActiveDownloadTaskFor(BindableObject bo)
		{
			try
			{
				IImageLoaderTask imageDownloadTask = GetActiveDownloadTask(bo);
				if (imageDownloadTask != null)
				{
					if (!imageDownloadTask.Completed)
					{
						Logger.LogVerbose("[Img] Cancelling active image download.");
						ImageDownloader.ImageService.CancelWorkFor(imageDownloadTask);
					}
					else
					{
						Logger.LogVerbose("[Img] Skip active image download cancellation since it already completed.");
					}
					SetActiveDownloadTask(bo, null);
				}
			}
			catch (Exception e)
			{
				Logger.LogError(e, "Cancelling active image download");
			}
		}

		/// <summary>
		/// At most one observer per element: it is created on attach only if none is stored, and
		/// removed on detach.
		/// </summary>
		internal static readonly BindableProperty PageMonitorProperty = BindableProperty.CreateAttached("PageMonitor", typeof(PageRemovalObserver), typeof(ImageProperties), null);

		internal static PageRemovalObserver GetPageMonitor(BindableObject bo)
		{
			return (PageRemovalObserver)bo.GetValue(PageMonitorProperty);
		}
		internal static void SetPageMonitor(BindableObject bo, PageRemovalObserver value)
		{
			bo.SetValue(PageMonitorProperty, value);
		}

		/// <summary>
		/// Defaults to false. Set while the fallback image is shown, so the saved background is
		/// written only once.
		/// </summary>
		internal static readonly BindableProperty ErrorOccurredProperty = BindableProperty.CreateAttached("ErrorOccurred", typeof(bool), typeof(ImageProperties), false);

		internal static bool GetErrorOccurred(BindableObject bo)
		{
			return (bool)bo.GetValue(ErrorOccurredProperty);
		}
		internal static void SetErrorOccurred(BindableObject bo, bool value)
		{
			bo.SetValue(ErrorOccurredProperty, value);
		}

		/// <summary>
		/// Filled only when the holder is an Image and the fallback image is shown.
		/// </summary>
		internal static readonly BindableProperty OriginalBackgroundColorProperty = BindableProperty.CreateAttached("OriginalBackgroundColor", typeof(Color), typeof(ImageProperties), default(Color));

		internal static Color GetOriginalBackgroundColor(BindableObject bo)
		{
			return (Color)bo.GetValue(OriginalBackgroundColorProperty);
		}
		internal static void SetOriginalBackgroundColor(BindableObject bo, Color value)
		{
			bo.SetValue(OriginalBackgroundColorProperty, value);
		}


		/// <summary>
		/// Compared with ImageName to skip reloading the same picture, and cleared when an error is
		/// shown.
		/// </summary>
		internal static readonly BindableProperty LastLoadedImageNameProperty = BindableProperty.CreateAttached("LastLoadedImageName", typeof(string), typeof(ImageProperties), null);

		internal static string GetLastLoadedImageName(BindableObject bo)
		{
			return (string)bo.GetValue(LastLoadedImageNameProperty);
		}
		internal static void SetLastLoadedImageName(BindableObject bo, string value)
		{
			bo.SetValue(LastLoadedImageNameProperty, value);
		}
	}
}
