/*
 * VOD settings, plus request and response shapes for starting an upload. The trailing slash on the
 * default BaseUrl keeps its last path segment when relative paths are resolved against it.
 */
namespace Valmedex.Corelib.Shared.ArvanVod.Models
{
    public class ArvanVodSettings
    {
        public string ApiKey { get; set; }
        public string ChannelId { get; set; }
        public string BaseUrl { get; set; } = "https://napi.arvancloud.ir/vod/2.0/";
    }

    public class InitiateUploadRequest
    {
        public string FileName { get; set; }
        public string FileType { get; set; }
        public long FileSize { get; set; } // In bytes
    }

    public class InitiateUploadResponse
    {
        public string UploadUrl { get; set; }
        public string FileId { get; set; }
    }
}
