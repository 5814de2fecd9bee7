// Stand-in for the firmware update server that RentaZo's Config and ResumeDownloader talk to.
// It serves the files of a data folder over HTTP on this machine, answering a Range request
// with 206 and the asked part, so a download can be resumed.
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace UpdateServer
{
    public class Server : IDisposable
    {
        private readonly HttpListener mListener = new HttpListener();
        private readonly string mRoot;

        public Server(string prefix, string root)
        {
            mRoot = Path.GetFullPath(root);
            mListener.Prefixes.Add(prefix);
            mListener.Start();
            Task.Run(() => serve());
        }

        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://localhost:18080/";
            string root = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            using (new Server(prefix, root))
            {
                Console.WriteLine("Serving " + root + " at " + prefix + "; Enter stops.");
                Console.ReadLine();
            }
        }

        private void serve()
        {
            while (mListener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = mListener.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                Task.Run(() => answer(context));
            }
        }

        private void answer(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                string path = Path.GetFullPath(Path.Combine(mRoot, Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/')));
                if (!path.StartsWith(mRoot + Path.DirectorySeparatorChar) || !File.Exists(path))
                {
                    response.StatusCode = 404;
                    return;
                }
                byte[] data = File.ReadAllBytes(path);
                long start = 0, end = data.Length - 1;
                Match range = Regex.Match(context.Request.Headers["Range"] ?? "", @"^bytes=(\d+)-(\d*)$");
                if (range.Success)
                {
                    start = long.Parse(range.Groups[1].Value);
                    if (range.Groups[2].Value.Length > 0)
                        end = Math.Min(end, long.Parse(range.Groups[2].Value));
                    if (start > end)
                    {
                        response.StatusCode = 416;
                        response.AddHeader("Content-Range", "bytes */" + data.Length);
                        return;
                    }
                    response.StatusCode = 206;
                    response.AddHeader("Content-Range", "bytes " + start + "-" + end + "/" + data.Length);
                }
                response.ContentType = path.EndsWith(".json") ? "application/json" : path.EndsWith(".htm") ? "text/html" : "application/octet-stream";
                response.ContentLength64 = end - start + 1;
                response.OutputStream.Write(data, (int)start, (int)(end - start + 1));
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                response.StatusCode = 500;
            }
            finally
            {
                response.Close();
            }
        }

        public void Dispose()
        {
            mListener.Close();
        }
    }
}
