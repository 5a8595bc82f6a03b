// Stand-in for Xamarin.FFImageLoading (FFImageLoading, FFImageLoading.Work): loading a URL into an ImageView fetches it
// with HttpClient in the background and keeps the bytes for the view; a failure after the retries calls the error callback.
using System;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Android.Widget;
using FFImageLoading.Work;

namespace FFImageLoading
{
    public class ImageService
    {
        static readonly HttpClient _http = new HttpClient();

        // The bytes last loaded into each view.
        internal static readonly ConditionalWeakTable<ImageView, byte[]> Images = new ConditionalWeakTable<ImageView, byte[]>();

        public static ImageService Instance { get; } = new ImageService();

        /// <summary>
        /// cacheDuration is ignored and nothing is cached, so each load downloads again; the real
        /// FFImageLoading caches images.
        /// </summary>
        public TaskParameter LoadUrl(string url, TimeSpan? cacheDuration = null) => new TaskParameter { Url = url };

        internal static async Task Load(TaskParameter p, ImageView imageView)
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    var bytes = await _http.GetByteArrayAsync(p.Url);
                    // The bytes are only stored against the view, and nothing is displayed. The
                    // real library decodes them into the ImageView.
                    StandIn.Device.RunOnUi(() => Images.AddOrUpdate(imageView, bytes));
                    return;
                }
                catch (Exception) when (attempt < p.RetryCount)
                {
                    await Task.Delay(p.RetryDelay);
                }
                catch (Exception e)
                {
                    StandIn.Device.RunOnUi(() => p.OnError?.Invoke(e));
                    return;
                }
            }
        }
    }

    public static class TaskParameterExtensions
    {
        public static IScheduledWork Into(this TaskParameter parameters, ImageView imageView)
        {
            _ = Task.Run(() => ImageService.Load(parameters, imageView));
            return parameters;
        }
    }
}

namespace FFImageLoading.Work
{
    public interface IScheduledWork
    {
    }

    public class TaskParameter : IScheduledWork
    {
        internal string Url;
        internal int RetryCount, RetryDelay;
        internal Action<Exception> OnError;

        public TaskParameter Retry(int retryCount, int millisecondDelay)
        {
            RetryCount = retryCount;
            RetryDelay = millisecondDelay;
            return this;
        }

        public TaskParameter Error(Action<Exception> action)
        {
            OnError = action;
            return this;
        }
    }
}
