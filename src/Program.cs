/*
 * Configures and starts the Blazor WebAssembly client. It first picks two configuration key names
 * from the hosting environment: one for the API base URL and one for the B2C authentication
 * section. Those two keys feed everything after them: the log ingest endpoint, the named
 * HttpClient's base address, the token handler's authorized URL and scope, and the MSAL options.
 * Serilog, HTTP clients, authorization policies, AutoMapper, API services and view models are all
 * registered on the builder before Build. The culture is set on the built host before RunAsync
 * starts rendering.
 */
using APIServices.Implementations;
using APIServices.Interfaces;
using APIServices.Models;
using AutoMapper;
using Blazored.LocalStorage;
using BlazorWasmLocalization.Extensions;
using Cropper.Blazor.Extensions;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.Extensions.Configuration;
using Recurop;
using Serilog;
using Serilog.Core;
using Serilog.Extensions.Logging;
using Serilog.Sinks.BrowserConsole;
using Serilog.Sinks.BrowserHttp;
using BelraNo.Client.Services;
using BelraNo.Client.ViewModels;
using BelraNo.Client.ViewModels.Implementations;
using BelraNo.Client.ViewModels.Interfaces;
using System.Net.Http.Json;

namespace BelraNo.Client
{
    public class Program
    {
        /// <summary>
        /// Every service registration must happen before builder.Build, because the service
        /// collection cannot be changed once the host exists.
        /// </summary>
        public static async Task Main(string[] args)
        {
            await DebugDelayAsync();

            // define Serilog as our logging. This is actually a switch that we can turn on and off, like 
            // any other Serilog sink, and we'll keep it for a later release
            // https://github.com/serilog/serilog-sinks-browserconsole
            var levelSwitch = new LoggingLevelSwitch
            {
                MinimumLevel = Serilog.Events.LogEventLevel.Information,
            };

            var builder = WebAssemblyHostBuilder.CreateDefault(args);

            string apiUrlKey = "", azureB2C = "";

            string deployingToDev = builder.Configuration["DeployingToDev"]!;
            Console.WriteLine("DeployingToDev: " + deployingToDev);
            // Exactly one branch runs, chosen by the environment name: Development, Production, or
            // the custom name "Local".
            if (builder.HostEnvironment.IsDevelopment())
            {
                apiUrlKey = "DevApiUrl";
                azureB2C = "AzureAdB2C-dev";
            }
            else if (builder.HostEnvironment.IsProduction())
            {
                // Boolean.Parse accepts only "true" or "false", ignoring case and surrounding
                // whitespace; any other value throws at startup. For example, "True" in a
                // production build sends it to the dev API and the dev B2C section.
                apiUrlKey = Boolean.Parse(builder.Configuration["DeployingToDev"]!) ? "DevApiUrl" : "ProdApiUrl";
                azureB2C = Boolean.Parse(builder.Configuration["DeployingToDev"]!) ? "AzureAdB2C-dev" : "AzureAdB2C";
            }
            else if (builder.HostEnvironment.IsEnvironment("Local"))
            {
                apiUrlKey = "LocalApiUrl";
                azureB2C = "AzureAdB2C-dev";
            }
            Console.WriteLine(apiUrlKey);
            Console.WriteLine(azureB2C);

            // One level switch feeds both the logger's MinimumLevel and the HTTP sink, so changing
            // its MinimumLevel changes both filters. The console sink's Verbose restriction cannot
            // let through anything below the logger's Information floor. The endpoint is plain
            // string concatenation, so the configured API URL needs a trailing slash for "ingest"
            // to become a path segment. InstanceId is a fresh GUID per page load, which tells
            // browser sessions apart in the collected logs.
            var httpBrowserLogger = new LoggerConfiguration()
                .MinimumLevel.ControlledBy(levelSwitch)
                .Enrich.WithProperty("InstanceId", Guid.NewGuid().ToString("n"))
                .WriteTo.BrowserHttp(controlLevelSwitch: levelSwitch,
                                     endpointUrl: builder.Configuration[apiUrlKey] + "ingest")
                .WriteTo.BrowserConsole(restrictedToMinimumLevel: Serilog.Events.LogEventLevel.Verbose)
            .CreateLogger();

            // With dispose false, disposing the host's logging provider leaves this logger open,
            // so the static Log.Logger assigned next keeps working.
            builder.Logging.AddSerilog(
                logger: httpBrowserLogger,
                dispose: false);

            Log.Logger = httpBrowserLogger;
            Log.Information("Marvin LMS client starting - hello browser from Marvin/BelraNo Serilogger... !");

            // App is mounted on the element with id "app", and HeadOutlet is rendered after the
            // existing head content so pages can add title and meta tags.
            builder.RootComponents.Add<App>("#app");
            builder.RootComponents.Add<HeadOutlet>("head::after");

            // Besides the async service, this also registers ISyncLocalStorageService, which is
            // resolved after Build for the culture setup. Stored JSON is written indented.
            builder
                .Services
                .AddBlazoredLocalStorage(config =>
                    config.JsonSerializerOptions.WriteIndented = true);

            Log.Information("Using ApiUrl: " + builder.Configuration[apiUrlKey]!);

            builder.Services.AddHttpClient<ICognitiveMlApi>();

            // The handler attaches an access token only to requests whose URL starts with the API
            // base URL, asking for the scope from the selected B2C section. It resolves
            // AuthorizationMessageHandler, which the MSAL registration below provides; the order
            // is fine because the lambda runs only when the client is created.
            builder.Services.AddHttpClient(
                    "Marvin.Api",
                    client => client.BaseAddress =
                        new Uri(builder.Configuration[apiUrlKey]!))
                .AddHttpMessageHandler(sp =>
                    sp.GetRequiredService<AuthorizationMessageHandler>()
                        .ConfigureHandler(new[] { builder.Configuration[apiUrlKey] }!,
                        new[] { builder.Configuration[azureB2C + ":Scope"] }!));

            // Anything that injects a plain HttpClient gets the named API client, with its base
            // address and token handler already set.
            builder.Services.AddScoped(sp =>
                sp.GetRequiredService<IHttpClientFactory>().CreateClient("Marvin.Api"));

            builder.Services.AddMsalAuthentication(options =>
            {
                // Binding comes first, so every assignment below overrides or adds to what the
                // configuration section supplied.
                builder.Configuration.Bind(azureB2C,
                    options.ProviderOptions.Authentication);

                // Because it follows Bind, this value replaces any ClientId from the bound
                // section.
                options.ProviderOptions.Authentication.ClientId = "00000000-0000-0000-0000-000000000000";

                // The same scope is requested at sign-in and by the message handler, so the first
                // API call can reuse the token acquired at login.
                options.ProviderOptions.DefaultAccessTokenScopes.Add(
                    builder.Configuration[azureB2C + ":Scope"]!);

                // Redirect mode navigates the whole page to the sign-in flow instead of opening a
                // popup.
                options.ProviderOptions.LoginMode = "Redirect";
            });

            // The policies are cumulative: each accepts its own role and every higher one, and
            // RequireClaim passes when the claim matches any listed value. For example, a user
            // whose extension_MarvinRole claim is "Teacher" passes Student, Author and Teacher but
            // fails Supervisor and Sysadmin. The claim type and values are compared exactly as
            // written.
            builder.Services.AddAuthorizationCore(options =>
            {
                options.AddPolicy("Student", policy => policy.RequireClaim(
                    "extension_MarvinRole", new[] { "Student", "Author", "Teacher", "Supervisor", "Sysadmin" }));
                options.AddPolicy("Author", policy => policy.RequireClaim(
                    "extension_MarvinRole", new[] { "Author", "Teacher", "Supervisor", "Sysadmin" }));
                options.AddPolicy("Teacher", policy => policy.RequireClaim(
                    "extension_MarvinRole", new[] { "Teacher", "Supervisor", "Sysadmin" }));
                options.AddPolicy("Supervisor", policy => policy.RequireClaim(
                    "extension_MarvinRole", new[] { "Supervisor", "Sysadmin" }));
                options.AddPolicy("Sysadmin", policy => policy.RequireClaim(
                    "extension_MarvinRole", new[] { "Sysadmin" }));
            });

            // The configuration is only built here; the IMapper created from it is registered as a
            // singleton further down.
            var mapper = new MapperConfiguration(config =>
            {
                // These three maps rely on matching member names between each DTO and its input
                // model.
                config.CreateMap<Marvin.Models.Dtos.CourseNodeDto, Marvin.Models.InputModels.CourseNodeInputModel>();                
                config.CreateMap<Marvin.Models.Dtos.ContentDto, Marvin.Models.InputModels.ContentInputModel>();
                config.CreateMap<Marvin.Models.Dtos.OrganizationDto, Marvin.Models.InputModels.OrganizationInputModel>();
                // The group map flattens nested objects into foreign-key ids on the input model,
                // for example src.Organization.OrganizationId becoming OrganizationId.
                config.CreateMap<Marvin.Models.Dtos.GroupDto, Marvin.Models.InputModels.GroupInputModel>()
                    .ForMember(dest => dest.OrganizationId, conf => conf.MapFrom(src => src.Organization.OrganizationId))
                    .ForMember(dest => dest.GroupTypeId, conf => conf.MapFrom(src => src.GroupType.GroupTypeId))
                    .ForMember(dest => dest.CreatorId, conf => conf.MapFrom(src => src.Creator.UserID));
            });

            // In WebAssembly there is a single scope for the app's lifetime, so scoped services
            // such as this cache behave like singletons shared by every component.
            builder.Services.AddScoped<UserInfoCache>();

            #region RegisterScopedServices
            // Each API service is scoped, so every component and view model in the running app
            // gets the same instance.
            builder.Services.AddScoped<IAgreementApi, AgreementApi>();
            builder.Services.AddScoped<ICourseApi, CourseApi>();
            builder.Services.AddScoped<IUserCourseApi, UserCourseApi>();
            builder.Services.AddScoped<IVideoClipApi, VideoClipApi>();
            // The generic CRUD service is registered separately for each DTO type it serves; a new
            // DTO type needs its own closed registration.
            builder.Services.AddScoped<ICrudServiceApi<Marvin.Models.Dtos.CourseDivisionDto>, CrudServiceApi<Marvin.Models.Dtos.CourseDivisionDto>>();
            builder.Services.AddScoped<ICrudServiceApi<Marvin.Models.Dtos.CourseCategoryDto>, CrudServiceApi<Marvin.Models.Dtos.CourseCategoryDto>>();
            builder.Services.AddScoped<ILogViewApi, LogViewApi>();
            builder.Services.AddScoped<ICourseNodeApi, CourseNodeApi>();
            builder.Services.AddScoped<ICourseUsersApi, CourseUsersApi>();
            builder.Services.AddScoped<IBlobStorageApi, BlobStorageApi>();
            builder.Services.AddScoped<IQuestionAnswerApi, QuestionAnswerApi>();
            builder.Services.AddScoped<IUserApi, UserApi>();
            builder.Services.AddScoped<IQuizAnswerApi, QuizAnswerApi>();
            builder.Services.AddScoped<IQuizApi, QuizApi>();
            builder.Services.AddScoped<IWebCamApi, WebCamApi>();
            builder.Services.AddScoped<ISurveyApi, SurveyApi>();
            builder.Services.AddScoped<IStatisticApi, StatisticApi>();
            builder.Services.AddScoped<IOrganizationApi, OrganizationApi>();
            builder.Services.AddScoped<IGroupApi, GroupApi>();
            builder.Services.AddScoped<IGroupCourseResultsApi, GroupCourseResultsApi>();
            builder.Services.AddScoped<ILearnerStateModelApi, LearnerStateModelApi>();
            builder.Services.AddScoped<ISemanticKernelApi, SemanticKernelApi>();
            builder.Services.AddScoped<IReportingApi, ReportingApi>();
            builder.Services.AddScoped<ICognitiveMlApi, CognitiveMlApi>();
            #endregion RegisterScopedServices

            // View models are scoped too, so state held in one survives navigation between pages
            // until the page is reloaded.
            builder.Services.AddScoped<IAgreementViewModel, AgreementViewModel>();
            builder.Services.AddScoped<IUserCourseViewModel, UserCourseViewModel>();
            builder.Services.AddScoped<ITestViewModel, TestViewModel>();
            builder.Services.AddScoped<IManageUserViewModel, ManageUserViewModel>();
            builder.Services.AddScoped<IGdprAgreementViewModel, GdprAgreementViewModel>();
            builder.Services.AddScoped<IUserViewModel, UserViewModel>();
            builder.Services.AddScoped<IManageCourseViewModel, ManageCourseViewModel>();
            builder.Services.AddScoped<ISerilogViewModel, SerilogViewModel>();
            builder.Services.AddScoped<ICourseOverviewViewModel, CourseOverviewViewModel>();
            builder.Services.AddScoped<ICourseSectionsViewModel, CourseSectionsViewModel>();
            builder.Services.AddScoped<ICourseNodesViewModel, CourseNodesViewModel>();
            builder.Services.AddScoped<ICourseTreeViewViewModel, CourseTreeViewViewModel>();
            builder.Services.AddScoped<ICourseStatisticsViewModel, CourseStatisticsViewModel>();
            builder.Services.AddScoped<IQuestionAnswerViewModel, QuestionAnswerViewModel>();
            builder.Services.AddScoped<IProgressPageViewModel, ProgressPageViewModel>();
            builder.Services.AddScoped<IQuizAnswerViewModel, QuizAnswerViewModel>();
            builder.Services.AddScoped<IQuizEditViewModel, QuizEditViewModel>();
            builder.Services.AddScoped<ICourseNodesEditViewModel, CourseNodesEditViewModel>();
            builder.Services.AddScoped<ICourseCreatorViewModel, CourseCreatorViewModel>();
            builder.Services.AddScoped<ICourseEditorViewModel, CourseEditorViewModel>();
            builder.Services.AddScoped<ISurveyViewModel, SurveyViewModel>();
            builder.Services.AddScoped<ITextImageEditViewModel, TextImageEditViewModel>();
            builder.Services.AddScoped<ITextEditViewModel, TextEditViewModel>();
            builder.Services.AddScoped<INavTreeSmallViewModel, NavTreeSmallViewModel>();
            builder.Services.AddScoped<INavTreeSmallEditViewModel, NavTreeSmallEditViewModel>();
            builder.Services.AddScoped<IManageOrganizationViewModel, ManageOrganizationViewModel>();
            builder.Services.AddScoped<IManageGroupViewModel, ManageGroupViewModel>();
            builder.Services.AddScoped<IManageGroupUsersViewModel, ManageGroupUsersViewModel>();
            builder.Services.AddScoped<IGroupCourseResultsViewModel, GroupCourseResultsViewModel>();
            builder.Services.AddScoped<IFeedbackViewModel, FeedbackViewModel>();
            builder.Services.AddScoped<IGraderViewModel, GraderViewModel>();
            builder.Services.AddScoped<IChatBotViewModel, ChatBotViewModel>();
            builder.Services.AddScoped<IReportingViewModel, ReportingViewModel>();
            builder.Services.AddScoped<IInsightsViewModel, InsightsViewModel>();
            // The timer is transient, so each consumer gets its own instance instead of sharing
            // one.
            builder.Services.AddTransient<BlazorTimer>();


            builder.Services.AddRecurop();

            // CreateMapper is called once here, so the whole app shares one IMapper built from the
            // configuration above.
            builder.Services.AddSingleton(mapper.CreateMapper());

            // Bind fills the settings object's properties from matching top-level configuration
            // keys once at startup. The resulting instance is registered as a singleton.
            var appSettings = new AppSettings();
            builder.Configuration.Bind(appSettings);
            builder.Services.AddSingleton(appSettings);

            builder.Services.AddTelerikBlazor();

            builder.Services.AddCropper();

            // Resource files for localized strings are looked up under the "Resources" folder.
            builder.Services.AddLocalization(opts => { opts.ResourcesPath = "Resources"; });

            var host = builder.Build();

            // The service is resolved from the built host's provider, which is why this step comes
            // after Build.
            var localStorage = host.Services.GetRequiredService<ISyncLocalStorageService>();

            // This runs before RunAsync, so whatever culture it sets is in place before the first
            // component renders.
            host.SetDefaultCulture(localStorage);

            await host.RunAsync();
        }

        private static async Task DebugDelayAsync()
        {
        }
    }
}
