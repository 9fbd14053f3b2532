/*
 * Moves images between the client and the server's blob storage. Four uploads post an
 * ImageInputModel as JSON to course, course-tile, user or organization paths, and each returns the
 * bool that Accepted derives from the response.
 */
using System.Net.Http.Json;
using APIServices.Interfaces;
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;

namespace APIServices.Implementations;

public class BlobStorageApi(HttpClient http) : IBlobStorageApi
{
    public Task<List<CourseBlobPathDto>> GetCourseBlobPathDtos(int courseId) =>
        http.GetAsync($"courses/{courseId}/images").Json<List<CourseBlobPathDto>>();

    public Task<bool> UploadImages(int courseId, ImageInputModel image) =>
        http.PostAsJsonAsync($"courses/{courseId}/images", image).Accepted();

    public Task<bool> UploadCourseImage(int courseId, ImageInputModel image) =>
        http.PostAsJsonAsync($"courses/{courseId}/tile-images", image).Accepted();

    public Task<bool> UploadUserImage(int userId, ImageInputModel image) =>
        http.PostAsJsonAsync($"users/{userId}/images", image).Accepted();

    public Task<bool> UploadOrganizationImage(int organizationId, ImageInputModel image) =>
        http.PostAsJsonAsync($"organizations/{organizationId}/images", image).Accepted();

    /// <summary>
    /// blobPath is escaped so a path such as a/b c.png travels as one query value, a%2Fb%20c.png.
    /// </summary>
    public Task<bool> DeleteCourseImage(int courseId, string blobPath, string isCourseTile) =>
        http.DeleteAsync($"courses/{courseId}/images?blobPath={Uri.EscapeDataString(blobPath)}&isCourseTile={isCourseTile}").Accepted();

    /// <summary>
    /// Calls HttpClient directly rather than a response helper. The bool prints as True or False,
    /// the same form DeleteCourseImage expects in its string argument.
    /// </summary>
    public Task<byte[]> DownloadImage(string courseId, string imageName, bool isCourseTile) =>
        http.GetByteArrayAsync($"courses/{courseId}/images/{Uri.EscapeDataString(imageName)}?isCourseTile={isCourseTile}");
}
