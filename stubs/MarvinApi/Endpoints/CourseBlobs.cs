// Stands in for the product's blob storage (IBlobStorageApi) and its public image hosts: uploaded images are kept in
// memory and served back at the URLs the client builds (storage.example, coursestorage.example, userstorage.example
// and organizationstorage.example map to this server): /courseblobs/c-{courseId}/{file},
// /courseblobs/coursetileblobs/c-{courseId}/{file} (for a course not yet saved, id 0: /courseblobs/coursetileblobs/{file}),
// /userblobs/u-{userId}/{file}, /organizationblobs/o-{id}/{file}.
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;
using MarvinApi.Data;
using Microsoft.AspNetCore.StaticFiles;

namespace MarvinApi.Endpoints;

public static class CourseBlobEndpoints
{
    private static readonly FileExtensionContentTypeProvider Types = new();

    public static void MapCourseBlobs(this WebApplication app, RouteGroupBuilder api)
    {
        // Content and tile images of the course. Tile images are listed under storage.example too, so the course export
        // (which strips "https://storage.example/courseblobs/") recognises them by their three-part path.
        api.MapGet("courses/{courseId:int}/images", (int courseId, Store store) =>
        {
            lock (store)
                return store.Blobs.Keys.Where(k => k.StartsWith($"courseblobs/c-{courseId}/") || k.StartsWith($"courseblobs/coursetileblobs/c-{courseId}/"))
                    .Select(k => new CourseBlobPathDto { BlobPath = "https://storage.example/" + k }).ToList();
        });

        api.MapPost("courses/{courseId:int}/images", (int courseId, ImageInputModel image, Store store) => Put(store, $"courseblobs/c-{courseId}/", image));
        api.MapPost("courses/{courseId:int}/tile-images", (int courseId, ImageInputModel image, Store store) => Put(store, Tiles(courseId), image));
        api.MapPost("users/{userId:int}/images", (int userId, ImageInputModel image, Store store) => Put(store, $"userblobs/u-{userId}/", image));
        api.MapPost("organizations/{organizationId:int}/images", (int organizationId, ImageInputModel image, Store store) => Put(store, $"organizationblobs/o-{organizationId}/", image));

        // blobPath is the image's full URL; the container named by isCourseTile must match it.
        api.MapDelete("courses/{courseId:int}/images", (int courseId, string blobPath, bool isCourseTile, Store store) =>
        {
            if (!Uri.TryCreate(blobPath, UriKind.Absolute, out var uri)) return Results.BadRequest();
            var key = Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/');
            if (!key.StartsWith(isCourseTile ? Tiles(courseId) : $"courseblobs/c-{courseId}/")) return Results.NotFound();
            lock (store) return store.Blobs.Remove(key) ? Results.Ok() : Results.NotFound();
        });

        api.MapGet("courses/{courseId:int}/images/{imageName}", (int courseId, string imageName, bool isCourseTile, Store store) =>
        {
            lock (store)
                return store.Blobs.TryGetValue(isCourseTile ? Tiles(courseId) + imageName : $"courseblobs/c-{courseId}/{imageName}", out var blob)
                    ? Results.File(blob.Bytes, "application/octet-stream") : Results.NotFound();
        });

        foreach (var container in new[] { "courseblobs", "userblobs", "organizationblobs" })
            app.MapGet($"/{container}/{{**path}}", (string path, Store store) =>
            {
                lock (store) return store.Blobs.TryGetValue($"{container}/{path}", out var blob) ? Results.File(blob.Bytes, blob.ContentType) : Results.NotFound();
            }).AllowAnonymous();
    }

    /// <summary>The tile images' folder of a course; a course not yet saved (id 0) keeps them at the root.</summary>
    private static string Tiles(int courseId) => courseId == 0 ? "courseblobs/coursetileblobs/" : $"courseblobs/coursetileblobs/c-{courseId}/";

    /// <summary>Stores the image under the folder by its file name (a URL given as name keeps only its last segment).</summary>
    private static IResult Put(Store store, string folder, ImageInputModel image)
    {
        var name = Path.GetFileName((image?.Name ?? "").Split('?')[0]);
        if (string.IsNullOrEmpty(name) || image.Image == null || image.Image.Length == 0) return Results.BadRequest();
        lock (store)
            store.Blobs[folder + name] = new StoredBlob { Bytes = image.Image, ContentType = Types.TryGetContentType(name, out var type) ? type : "application/octet-stream" };
        return Results.Ok();
    }
}
