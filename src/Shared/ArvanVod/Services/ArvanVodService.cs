/*
 * Starts a resumable tus upload. It posts the file's size and its Base64-encoded name and type to
 * the channel's files endpoint, then returns the Location header the server sends for the new
 * upload. The named HttpClient supplies the base address and credentials, and ChannelId comes from
 * the options set at registration.
 */
using Microsoft.Extensions.Options;
using Valmedex.Corelib.Shared.ArvanVod.Models;
using System.Linq;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Threading.Tasks;

namespace Valmedex.Corelib.Shared.ArvanVod.Services
{
    public class ArvanVodService : IArvanVodService
    {
        internal const string HttpClientName = "ArvanVodClient";
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly ArvanVodSettings _settings;

        public ArvanVodService(IHttpClientFactory httpClientFactory, IOptions<ArvanVodSettings> settings)
        {
            _httpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
            _settings = settings?.Value ?? throw new ArgumentNullException(nameof(settings));
        }

        public async Task<string> InitiateUploadAsync(string fileName, string fileType, long fileSize)
        {
            var client = _httpClientFactory.CreateClient(HttpClientName);


            // Encode filename and filetype using Base64
            var encodedFileName = Convert.ToBase64String(Encoding.UTF8.GetBytes(fileName));
            // tus metadata is a list of comma-separated key and value pairs with Base64 values.
            // For example, "a.mp4" encodes as YS5tcDQ=, which gives "filename YS5tcDQ=,filetype
            // ...".
            var encodedFileType = Convert.ToBase64String(Encoding.UTF8.GetBytes(fileType));

            // Format the custom header value
            var metadataHeader = $"filename {encodedFileName},filetype {encodedFileType}";

            using var request = new HttpRequestMessage(HttpMethod.Post, $"channels/{_settings.ChannelId}/files");
            request.Headers.Add("Upload-Length", fileSize.ToString());
            request.Headers.Add("Upload-Metadata", metadataHeader);
            request.Headers.Add("tus-resumable", "1.0.0");


            using var response = await client.SendAsync(request);


            // Any non-2xx status throws HttpRequestException here, before the Location header is
            // read.
            response.EnsureSuccessStatusCode();


            if (response.Headers.TryGetValues("Location", out var values))
            {
                // Returns the first Location value exactly as sent, which may be relative to the
                // base address.
                return values.FirstOrDefault();
            }


            throw new Exception("Location header was missing from Arvan response.");
        }
    }
}
