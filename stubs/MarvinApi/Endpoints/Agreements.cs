// Stands in for the product's backend API: legal agreements, their texts and the users' consents (IAgreementApi).
using System.Security.Claims;
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;
using MarvinApi.Data;

namespace MarvinApi.Endpoints;

public static partial class PeopleEndpoints
{
    /// <summary>The agreement type every user must accept; also the client's page route ("/gdpr").</summary>
    private const string RequiredAgreementType = "gdpr";

    private static AgreementTextDto ToDto(StoredAgreementText t) => new()
    {
        AgreementTextId = t.Id, Agreement_Text = t.Text, Language = t.Language, Author = t.Author, Created = t.Created, LastModifed = t.LastModified
    };

    private static AgreementDto ToDto(Store store, StoredAgreement a, IEnumerable<StoredAgreementText> texts = null) => new()
    {
        AgreementId = a.Id, Type = a.Type, Version = a.Version, Active = a.Active, Created = a.Created, LastModifed = a.LastModified,
        Agreement_Texts = (texts ?? store.AgreementTexts.Where(t => t.AgreementId == a.Id)).Select(ToDto).ToList()
    };

    /// <summary>The active agreement of a type that applies to the user: their organization's, else any organization's.</summary>
    private static StoredAgreement ActiveAgreementFor(Store store, int userId, string type)
    {
        var orgId = store.Users.FirstOrDefault(u => u.Id == userId)?.OrganizationId ?? 0;
        var active = store.Agreements.Where(a => a.Active && string.Equals(a.Type, type, StringComparison.OrdinalIgnoreCase)).OrderBy(a => a.OrganizationId).ToList();
        return active.FirstOrDefault(a => a.OrganizationId == orgId) ?? active.FirstOrDefault();
    }

    /// <summary>One active agreement per type within an organization: activating one deactivates the others.</summary>
    private static void ApplyAgreement(Store store, StoredAgreement a, AgreementInputModel model)
    {
        a.Type = model.Type;
        a.Version = model.Version;
        a.Active = model.Active;
        a.LastModified = DateTime.UtcNow;
        if (a.Active)
            foreach (var other in store.Agreements.Where(o => o != a && o.Active && o.OrganizationId == a.OrganizationId && o.Type == a.Type))
            {
                other.Active = false;
                other.LastModified = a.LastModified;
            }
    }

    private static void MapAgreements(this WebApplication app)
    {
        var api = app.MapGroup("/api").RequireAuthorization();

        // The active agreement with its text in the asked language ("en", "is"; else English, else any).
        api.MapGet("agreements/active/{type}", (string type, string language, ClaimsPrincipal user, Store store) =>
        {
            lock (store)
            {
                var agreement = ActiveAgreementFor(store, Me(user), type);
                var texts = agreement == null ? new List<StoredAgreementText>() : store.AgreementTexts.Where(t => t.AgreementId == agreement.Id).ToList();
                var lang = string.IsNullOrEmpty(language) ? "en" : language.Split('-')[0];
                var text = texts.FirstOrDefault(t => string.Equals(t.Language, language, StringComparison.OrdinalIgnoreCase))
                    ?? texts.FirstOrDefault(t => string.Equals(t.Language?.Split('-')[0], lang, StringComparison.OrdinalIgnoreCase))
                    ?? texts.FirstOrDefault(t => t.Language == "en") ?? texts.FirstOrDefault();
                return text == null ? Results.NotFound() : Results.Ok(ToDto(store, agreement, new[] { text }));
            }
        });

        // True when the user's latest record for the applicable active agreement is a consent (or no such agreement exists).
        api.MapGet("users/{userId:int}/agreements/{type}/accepted", (int userId, string type, Store store) =>
        {
            lock (store)
            {
                var agreement = ActiveAgreementFor(store, userId, type);
                return agreement == null || (store.UserAgreements.Where(r => r.UserId == userId && r.AgreementId == agreement.Id)
                    .OrderBy(r => r.Id).LastOrDefault()?.Accepted ?? false);
            }
        });

        api.MapPost("users/{userId:int}/agreements/{agreementId:int}", (int userId, int agreementId, bool accepted, Store store) =>
        {
            lock (store)
            {
                if (!store.Users.Any(u => u.Id == userId) || !store.Agreements.Any(a => a.Id == agreementId)) return Results.NotFound();
                store.UserAgreements.Add(new StoredUserAgreement
                {
                    Id = Store.NextId(store.UserAgreements.Select(r => r.Id)), UserId = userId, AgreementId = agreementId, Accepted = accepted, Time = DateTime.UtcNow
                });
                return Results.Ok();
            }
        });

        api.MapGet("agreements/required-type", () => RequiredAgreementType);

        api.MapGet("agreements", (Store store) =>
        {
            lock (store) return store.Agreements.Select(a => ToDto(store, a)).ToList();
        });

        api.MapGet("organizations/{organizationId:int}/agreements", (int organizationId, Store store) =>
        {
            lock (store) return store.Agreements.Where(a => a.OrganizationId == organizationId).Select(a => ToDto(store, a)).ToList();
        });

        api.MapPost("organizations/{organizationId:int}/agreements", (int organizationId, int creatorUserId, AgreementInputModel model, Store store) =>
        {
            if (string.IsNullOrWhiteSpace(model.Type)) return Results.BadRequest("The agreement needs a type.");
            lock (store)
            {
                var agreement = new StoredAgreement
                {
                    Id = Store.NextId(store.Agreements.Select(a => a.Id)), OrganizationId = organizationId, CreatorUserId = creatorUserId, Created = DateTime.UtcNow
                };
                ApplyAgreement(store, agreement, model);
                store.Agreements.Add(agreement);
                return Results.Ok(ToDto(store, agreement));
            }
        });

        api.MapPut("agreements/{agreementId:int}", (int agreementId, AgreementInputModel model, Store store) =>
        {
            if (string.IsNullOrWhiteSpace(model.Type)) return Results.BadRequest("The agreement needs a type.");
            lock (store)
            {
                var agreement = store.Agreements.FirstOrDefault(a => a.Id == agreementId);
                if (agreement == null) return Results.NotFound();
                ApplyAgreement(store, agreement, model);
                return Results.Ok(ToDto(store, agreement));
            }
        });

        // "Success", or a refusal for an active agreement or one that still has texts or consent records.
        api.MapDelete("agreements/{agreementId:int}", (int agreementId, Store store) =>
        {
            lock (store)
            {
                var agreement = store.Agreements.FirstOrDefault(a => a.Id == agreementId);
                if (agreement == null) return Results.NotFound("Agreement not found.");
                if (agreement.Active) return Results.Conflict("Active agreements cannot be deleted");
                if (store.AgreementTexts.Any(t => t.AgreementId == agreementId) || store.UserAgreements.Any(r => r.AgreementId == agreementId))
                    return Results.Conflict("Cannot delete agreement because of dependent data.");
                store.Agreements.Remove(agreement);
                return Results.Ok("Success");
            }
        });

        // One text per language.
        api.MapPost("agreements/{agreementId:int}/texts", (int agreementId, AgreementTextInputModel model, Store store) =>
        {
            if (string.IsNullOrEmpty(model.Agreement_Text) || string.IsNullOrEmpty(model.Language)) return Results.BadRequest("Text and language are required.");
            lock (store)
            {
                if (!store.Agreements.Any(a => a.Id == agreementId)) return Results.NotFound();
                if (store.AgreementTexts.Any(t => t.AgreementId == agreementId && t.Language == model.Language))
                    return Results.Conflict("Text with this language already exist!");
                var text = new StoredAgreementText
                {
                    Id = Store.NextId(store.AgreementTexts.Select(t => t.Id)), AgreementId = agreementId, Text = model.Agreement_Text,
                    Language = model.Language, Author = model.Author, Created = DateTime.UtcNow, LastModified = DateTime.UtcNow
                };
                store.AgreementTexts.Add(text);
                return Results.Ok(ToDto(text));
            }
        });

        api.MapPut("agreements/{agreementId:int}/texts/{agreementTextId:int}", (int agreementId, int agreementTextId, AgreementTextInputModel model, Store store) =>
        {
            if (string.IsNullOrEmpty(model.Agreement_Text) || string.IsNullOrEmpty(model.Language)) return Results.BadRequest("Text and language are required.");
            lock (store)
            {
                var text = store.AgreementTexts.FirstOrDefault(t => t.Id == agreementTextId && t.AgreementId == agreementId);
                if (text == null) return Results.NotFound();
                if (store.AgreementTexts.Any(t => t != text && t.AgreementId == agreementId && t.Language == model.Language))
                    return Results.Conflict("Text with this language already exist!");
                text.Text = model.Agreement_Text;
                text.Language = model.Language;
                text.Author = model.Author;
                text.LastModified = DateTime.UtcNow;
                return Results.Ok(ToDto(text));
            }
        });

        api.MapDelete("agreements/{agreementId:int}/texts/{agreementTextId:int}", (int agreementId, int agreementTextId, Store store) =>
        {
            lock (store)
                return store.AgreementTexts.RemoveAll(t => t.Id == agreementTextId && t.AgreementId == agreementId) > 0 ? Results.Ok() : Results.NotFound();
        });
    }
}
