/*
 * Declares the blob-storage image operations. Uploads and deletes return bool, and the download
 * returns raw bytes.
 */
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;

namespace APIServices.Interfaces;

public interface IBlobStorageApi
{
    /// <summary>
    /// Lists the stored blob paths of a course's images.
    /// </summary>
    Task<List<CourseBlobPathDto>> GetCourseBlobPathDtos(int courseId);
    Task<bool> UploadImages(int courseId, ImageInputModel image);
    Task<bool> UploadCourseImage(int courseId, ImageInputModel image);
    Task<bool> UploadUserImage(int userId, ImageInputModel image);
    Task<bool> UploadOrganizationImage(int organizationId, ImageInputModel image);
    /// <summary>isCourseTile is "True" or "False".</summary>
    Task<bool> DeleteCourseImage(int courseId, string blobPath, string isCourseTile);
    /// <summary>A refused download throws HttpRequestException.</summary>
    Task<byte[]> DownloadImage(string courseId, string imageName, bool isCourseTile);
}
