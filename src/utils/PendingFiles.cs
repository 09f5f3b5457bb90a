using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace cer_dialog.utils
{
    /// <summary>
    /// Uploads the report's files in the background. Each file is an HTTP PUT of its bytes to
    /// {upload-url}/{report-id}/{file name}, and a 2xx answer means it arrived.
    /// </summary>
    public static class PendingFiles
    {
        private static readonly HttpClient m_client = new();
        private static readonly List<Task> m_uploads = new();
        private static string m_uploadUrl;
        private static long m_reportID;
        private static List<string> m_files = new();

        /// <summary>
        /// Keeps the upload address, the report id and each listed file that exists. A missing
        /// file is logged as a warning and left out.
        /// </summary>
        public static void Prepare( Options options )
        {
            m_uploadUrl = options.UploadUrl;
            m_reportID = options.ReportID;
            m_files = new List<string>();
            foreach (string file in options.Files ?? new List<string>())
            {
                if (File.Exists(file))
                {
                    m_files.Add(file);
                }
                else
                {
                    Log.Message(Level.Warn, "Report file not found: " + file);
                }
            }
        }

        /// <summary>
        /// Uploads the kept files and the report file. True when every file arrived.
        /// </summary>
        public static Task<bool> Send( string reportFile )
        {
            List<Task<bool>> uploads = m_files.Append(reportFile).Select(Upload).ToList();
            return Task.WhenAll(uploads).ContinueWith(results => results.Result.All(arrived => arrived));
        }

        /// <summary>
        /// Uploads one file. A failure is logged and gives false; nothing is thrown.
        /// </summary>
        public static Task<bool> Upload( string file )
        {
            Task<bool> upload = Task.Run(async () =>
            {
                try
                {
                    if (string.IsNullOrEmpty(m_uploadUrl))
                    {
                        throw new InvalidOperationException("no upload-url is set");
                    }
                    using var content = new ByteArrayContent(await File.ReadAllBytesAsync(file));
                    string url = m_uploadUrl.TrimEnd('/') + "/" + m_reportID + "/" + Path.GetFileName(file);
                    using HttpResponseMessage response = await m_client.PutAsync(url, content);
                    response.EnsureSuccessStatusCode();
                    return true;
                }
                catch (Exception e)
                {
                    Log.Message(Level.Error, "Failed to upload " + file + ", " + e.Message);
                    return false;
                }
            });
            lock (m_uploads)
            {
                m_uploads.Add(upload);
            }
            return upload;
        }

        /// <summary>
        /// Blocks until every upload started so far has ended.
        /// </summary>
        public static void Wait()
        {
            Task[] uploads;
            lock (m_uploads)
            {
                uploads = m_uploads.ToArray();
            }
            Task.WaitAll(uploads);
        }
    }
}
