/*
 * Describes a file to send back: its bytes, MIME type and download name. The content-type-only
 * constructor leaves FileContent and FileDownloadName null, so readers must expect no body.
 */
namespace Valmedex.Corelib.Models
{
    public class FileResponseModel
    {
        public FileResponseModel(byte[] fileContent, string contentType, string fileDownloadName)
        {
            FileContent = fileContent;
            ContentType = contentType;
            FileDownloadName = fileDownloadName;
        }

        public FileResponseModel(string contentType)
        {
            ContentType = contentType;
        }

        public byte[] FileContent { get; set; }
        public string ContentType { get; set; }
        public string FileDownloadName { get; set; }
    }
}
