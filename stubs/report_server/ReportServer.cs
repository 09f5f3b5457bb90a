// Stand-in for the server that receives crash reports, which can't be had here. Started as
// `dotnet run --project stubs/report_server -- PREFIX FOLDER`, it stores the body of each
// PUT {PREFIX}{report-id}/{file name} at FOLDER/{report-id}/{file name} and answers 201.
// Any other request gets 405.
using System;
using System.IO;
using System.Net;

namespace report_server
{
    public static class ReportServer
    {
        public static void Main( string[] args )
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(args[0]);
            listener.Start();
            Serve(listener, args[1]);
        }

        /// <summary>
        /// Answers requests until the listener is stopped.
        /// </summary>
        public static void Serve( HttpListener listener, string folder )
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    // The listener was stopped.
                    return;
                }
                string[] parts = context.Request.Url.AbsolutePath.Trim('/').Split('/');
                if (context.Request.HttpMethod == "PUT" && parts.Length == 2)
                {
                    string file = Path.Combine(folder, parts[0], Uri.UnescapeDataString(parts[1]));
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    using (FileStream stream = File.Create(file))
                    {
                        context.Request.InputStream.CopyTo(stream);
                    }
                    Console.WriteLine("stored " + file);
                    context.Response.StatusCode = 201;
                }
                else
                {
                    context.Response.StatusCode = 405;
                }
                context.Response.Close();
            }
        }
    }
}
