using System;
using log4net;
using System.Net;
using DownloadPlugin.Abstract;

namespace DownloadPlugin.Implementation
{
    public class DataLoader : IDataLoader
    {
        private readonly WebClient _client;

        private static readonly ILog Log = LogManager.GetLogger(typeof(DownloadPlugin));

        /// <summary>
        /// One WebClient serves every request; calls on an instance are serialised with a lock.
        /// </summary>
        public DataLoader()
        {
            _client = new WebClient();
        }

        public byte[] DownloadData(string url)
        {
            // new Uri throws UriFormatException for a malformed or relative address before any
            // request is made.
            lock (_client) return _client.DownloadData(new Uri(url));
        }

        public void DownloadFile(string url, string filename)
        {
            lock (_client) _client.DownloadFile(new Uri(url), filename);
        }
    }
}
