using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using RentaZo.Models;

namespace RentaZo.Helpers
{
    /// <summary>
    /// Downloads a firmware package to temp/ under the current directory, resuming a partial
    /// file there with an HTTP Range request.
    /// </summary>
    public class ResumeDownloader
    {
        public delegate void Started(long contentLength);
        /// <summary>
        /// Raised once the server answers, with the number of bytes it is about to send.
        /// </summary>
        public event Started OnStarted;

        public delegate void ProgressChanged(int percent);
        public event ProgressChanged OnProgressChanged;

        public delegate void Completed(string error);
        /// <summary>
        /// Raised once per download: null on success, else the error text.
        /// </summary>
        public event Completed OnCompleted;

        private static readonly HttpClient mClient = new HttpClient();
        private CancellationTokenSource mCancel = new CancellationTokenSource();

        /// <summary>
        /// Stops the download; the partial file stays for a later resume.
        /// </summary>
        public void Cancel()
        {
            mCancel.Cancel();
        }

        public async Task<bool> StartDownloadAsync(FwItem fwItem)
        {
            string error = null;
            try
            {
                Uri uri = new Uri(fwItem.Urls[0]);
                // The last URL segment without its query, the name DownloadPage checks.
                string dir = Path.Combine(Directory.GetCurrentDirectory(), "temp");
                string path = Path.Combine(dir, fwItem.Urls[0].Split('?')[0].Split('/').Last());
                Directory.CreateDirectory(dir);

                long done = File.Exists(path) ? new FileInfo(path).Length : 0;
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, uri);
                if (done > 0 && done < fwItem.Actual_content_size)
                {
                    Range range = new Range { Start = done, End = fwItem.Actual_content_size - 1 };
                    request.Headers.Range = new RangeHeaderValue(range.Start, range.End);
                }
                else
                {
                    done = 0;
                }
                Log.i("ResumeDownloader", uri + " from " + done);

                using (HttpResponseMessage response = await mClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, mCancel.Token))
                {
                    response.EnsureSuccessStatusCode();
                    // A server that ignores the range sends the whole file again.
                    if (response.StatusCode != HttpStatusCode.PartialContent)
                    {
                        done = 0;
                    }
                    long total = done + (response.Content.Headers.ContentLength ?? fwItem.Actual_content_size - done);
                    OnStarted?.Invoke(total - done);

                    using (Stream from = await response.Content.ReadAsStreamAsync())
                    using (FileStream to = new FileStream(path, done > 0 ? FileMode.Append : FileMode.Create))
                    {
                        byte[] buffer = new byte[81920];
                        int percent = -1;
                        int read;
                        while ((read = await from.ReadAsync(buffer, 0, buffer.Length, mCancel.Token)) > 0)
                        {
                            await to.WriteAsync(buffer, 0, read);
                            done += read;
                            int now = total > 0 ? (int)(done * 100 / total) : 100;
                            if (now != percent)
                            {
                                percent = now;
                                OnProgressChanged?.Invoke(percent);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.e("ResumeDownloader", e.ToString());
                error = e.Message;
            }
            OnCompleted?.Invoke(error);
            return error == null;
        }
    }
}
