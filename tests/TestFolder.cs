using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using cer_dialog;
using report_server;
using Xunit;

// PendingFiles and Log hold static state, so no two tests run at the same time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace tests
{
    /// <summary>
    /// A temporary folder with a log file that Log.Init opened, and the report server stand-in
    /// on 127.0.0.1 at a free port, storing what it receives under Received.
    /// </summary>
    public sealed class TestFolder : IDisposable
    {
        private readonly HttpListener m_listener = new();

        public TestFolder()
        {
            Root = Directory.CreateTempSubdirectory("cer_dialog_").FullName;
            Log.Init(Path.Combine(Root, "dialog.log"));

            UploadUrl = FreeAddress();
            m_listener.Prefixes.Add(UploadUrl);
            m_listener.Start();
            new Thread(() => ReportServer.Serve(m_listener, Received)) { IsBackground = true }.Start();
        }

        /// <summary>
        /// An address on 127.0.0.1 at a port that was free a moment ago.
        /// </summary>
        public static string FreeAddress()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string address = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            return address;
        }

        public string Root { get; }

        public string UploadUrl { get; }

        public string Received
        {
            get { return Path.Combine(Root, "received"); }
        }

        /// <summary>
        /// Writes the option file and reads it through CommandlineOptions, as Main does.
        /// </summary>
        public Options ReadOptions( string json, out string optionFile )
        {
            optionFile = Path.Combine(Root, "options.json");
            File.WriteAllText(optionFile, json);
            return new CommandlineOptions { OptionFile = optionFile }.LaunchOptions;
        }

        public string ReadLog()
        {
            using var stream = new FileStream(Path.Combine(Root, "dialog.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            return new StreamReader(stream).ReadToEnd();
        }

        public void Dispose()
        {
            m_listener.Stop();
            Directory.Delete(Root, true);
        }
    }
}
