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
        /// One WebClient serves every request, so calls on an instance must not overlap.
        /// </summary>
        public DataLoader()
        {
            _client = new WebClient();
        }

        public byte[] DownloadData(string url)
        {
            // new Uri throws UriFormatException for a malformed or relative address before any
            // request is made.
            return _client.DownloadData(new Uri(url));
        }

        public void DownloadFile(string url, string filename)
        {
            _client.DownloadFile(new Uri(url), filename);
        }
    }
}
