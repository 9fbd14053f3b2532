using System.Security.Claims;
using APIServices.Implementations;
using APIServices.Models;
using AutoMapper;
using Blazored.LocalStorage;
using Bunit;
using Cropper.Blazor.Extensions;
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;
using Microsoft.Extensions.DependencyInjection;
using Recurop;

namespace BelraNo.Tests;

/// <summary>
/// A bUnit context joined like src/Program.cs: every XxxApi and view model registered against its interface,
/// the API client pointed at the backend stand-in in memory, signed in as one stored user.
/// </summary>
public class ClientContext : BunitContext
{
    public ClientContext(Backend backend, int userId)
    {
        var user = backend.Store.Users.First(u => u.Id == userId);
        JSInterop.Mode = JSRuntimeMode.Loose;
        Services.AddScoped(_ => backend.ClientFor(userId));
        foreach (var type in typeof(UserInfoCache).Assembly.GetTypes().Concat(typeof(BelraNo.Client.Program).Assembly.GetTypes())
                     .Where(t => t.IsClass && !t.IsAbstract && !t.IsGenericType))
            foreach (var contract in type.GetInterfaces().Where(i => i.Name == "I" + type.Name))
                Services.AddScoped(contract, type);
        Services.AddScoped<UserInfoCache>();
        Services.AddSingleton(new AppSettings());
        Services.AddBlazoredLocalStorage();
        Services.AddRecurop();
        Services.AddTelerikBlazor();
        Services.AddCropper();
        Services.AddLocalization(o => o.ResourcesPath = "Resources");
        Services.AddSingleton(new MapperConfiguration(c =>
        {
            c.CreateMap<CourseNodeDto, CourseNodeInputModel>();
            c.CreateMap<ContentDto, ContentInputModel>();
            c.CreateMap<OrganizationDto, OrganizationInputModel>();
            c.CreateMap<GroupDto, GroupInputModel>()
                .ForMember(d => d.OrganizationId, o => o.MapFrom(s => s.Organization.OrganizationId))
                .ForMember(d => d.GroupTypeId, o => o.MapFrom(s => s.GroupType.GroupTypeId))
                .ForMember(d => d.CreatorId, o => o.MapFrom(s => s.Creator.UserID));
        }).CreateMapper());
        AddAuthorization().SetAuthorized(user.DisplayName).SetClaims(
            new Claim("extension_MarvinUserId", user.Id.ToString()),
            new Claim("extension_MarvinRole", user.Role),
            new Claim("emails", $"[\"{user.Email}\"]"),
            new Claim("name", user.DisplayName));
    }
}

public static class Renders
{
    /// <summary>Waits until the page has stopped rendering for a moment (its loads are done), so that an act is not lost to a later render.</summary>
    public static async Task Settle<T>(this IRenderedComponent<T> page) where T : Microsoft.AspNetCore.Components.IComponent
    {
        for (int i = 0, last = -1; i < 20 && page.RenderCount != last; i++)
        {
            last = page.RenderCount;
            await Task.Delay(250).ConfigureAwait(false);
        }
    }
}
