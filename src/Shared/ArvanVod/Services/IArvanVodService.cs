namespace Valmedex.Corelib.Shared.ArvanVod.Services;

/// <summary>
/// Starts an upload for a file described by name, type and size, and returns the uploaded file's
/// address.
/// </summary>
public interface IArvanVodService
{
    /// <summary>
    /// آپلود فایل به آروان ابری
    /// </summary>
    /// <param name="fileName">نام فایل</param>
    /// <param name="fileType">نوع فایل</param>
    /// <param name="fileSize">سایز فایل</param>
    /// <returns>آدرس فایل آپلود شده</returns>
    Task<string> InitiateUploadAsync(string fileName, string fileType, long fileSize);
}
