/*
 * Configures and starts the ASP.NET Core portal: configuration, localization, MVC with plugin
 * parts, SignalR, the database context, permissions, notifications, Identity with custom stores,
 * and OpenID Connect sign-in. Extension points are found by scanning every loaded application
 * part, so plugins must be in the part manager before that scan runs. Each request may first have
 * its language prefix stripped. Static files are served, and every request goes to the install
 * screen until the system is installed. Authentication, localization and authorization then run
 * before the controller routes and the two SignalR hubs.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.AspNetCore.Razor.Hosting;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Options;
using Peach.Core;
using Peach.Core.Auth;
using Peach.Core.Auth.Handlers;
using Peach.Core.DatabaseContext;
using Peach.Core.Hubs;
using Peach.Core.Interfaces;
using Peach.Core.Localization;
using Peach.Core.Models.Auth;
using Peach.Core.Services;
using Peach.Core.Services.Notifications;
using Peach.Core.Shared.Interfaces;
using Peach.Dashboard.KPI.Extensions;
using Peach.Dashboard.KPI.Hubs;

[assembly: RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.Views_Users_Details), "mvc.1.0.view", "/Views/Users/Details.cshtml")]

var builder = WebApplication.CreateBuilder(args);
// PluginController writes this file; LoadPlugins and PluginController read PluginSettings from it.
builder.Configuration.AddJsonFile("appsettings.Plugins.json", optional: true, reloadOnChange: true);

// A missing section yields default options. The values are read once at startup, and that one
// instance is what gets registered.
var localization = builder.Configuration.GetSection(PeachLocalizationOptions.SectionName).Get<PeachLocalizationOptions>() ?? new PeachLocalizationOptions();
builder.Services.AddLocalization();
// The layout lists a page's hreflang alternates from these settings.
builder.Services.AddSingleton(localization);
// Request localization is configured here, and added to the pipeline later, only when the options
// enable it.
if (localization.Enabled)
{
    builder.Services.Configure<RequestLocalizationOptions>(options => PeachLocalization.Configure(options, localization));
}

// Runtime compilation renders the report views that ReportsController writes from a report's assembly.
var mvc = builder.Services.AddControllersWithViews()
    .AddRazorRuntimeCompilation()
    .AddDataAnnotationsLocalization(options => options.DataAnnotationLocalizerProvider = (_, factory) => factory.Create(typeof(PeachText)));
// Plugins load right after MVC is added, so their assemblies are already application parts when
// the extension scan below runs.
Startup.LoadPlugins(mvc, builder.Configuration);

builder.Services.AddSession();
builder.Services.AddHttpContextAccessor();
builder.Services.AddSignalR();

// One database context instance is shared by the whole application.
builder.Services.AddSingleton<IPeachCoreDBContext, PeachCoreDBContext>();
// Registers the core context's connection name and type with SystemEnrollmentService before the
// app is built.
SystemEnrollmentService.RegisterForDeployent(PeachCoreDBContext.ConnectionName, typeof(PeachCoreDBContext));
builder.Services.AddScoped<SystemEnrollmentService>();
builder.Services.AddScoped<ILoggerService, LoggerService>();
builder.Services.AddSingleton<PermissionDiscoveryService>();
builder.Services.AddSingleton<PermissionService>();
// The same PermissionService singleton also serves as the claims transformation, so both roles
// share one instance.
builder.Services.AddSingleton<IClaimsTransformation>(sp => sp.GetRequiredService<PermissionService>());
builder.Services.AddSingleton<IAuthorizationPolicyProvider, PermissionPolicyProvider>();
builder.Services.AddSingleton<IAuthorizationHandler, PermissionAuthorizationHandler>();
builder.Services.AddScoped<PageExtensionService>();
builder.Services.AddScoped<NavMenuManager>();
builder.Services.AddSingleton<IKpiRegistry, KpiRegistry>();
builder.Services.AddScoped<IViewRenderService, ViewRenderService>();
builder.Services.Configure<WebPushOptions>(builder.Configuration.GetSection(WebPushOptions.SectionName));
builder.Services.AddHttpClient<IWebPushSender, WebPushSender>();
builder.Services.AddScoped<NotificationPreferenceService>();
builder.Services.AddScoped<INotificationService, NotificationService>();
// Three channels are registered under one interface. Resolving IEnumerable<INotificationChannel>
// yields all three, in registration order.
builder.Services.AddScoped<INotificationChannel, SignalRNotificationChannel>();
builder.Services.AddScoped<INotificationChannel, BrowserPushNotificationChannel>();
builder.Services.AddScoped<INotificationChannel, InstalledAppPushNotificationChannel>();

// Identity runs on the custom user and role stores, with a custom sign-in manager and claims
// principal factory.
builder.Services.AddIdentity<ApplicationUser, IdentityRole>()
    .AddUserStore<CustomUserStore>()
    .AddRoleStore<CustomRoleStore>()
    .AddSignInManager<AppSignInManager>()
    .AddClaimsPrincipalFactory<AppClaimsPrincipalFactory>()
    .AddDefaultTokenProviders();
// One sign-in serves every language's URLs, though a language prefix is moved into PathBase.
builder.Services.ConfigureApplicationCookie(options => options.Cookie.Path = "/");
builder.Services.AddScoped<ISecurityStampValidator, PeachSecurityStampValidator>();
// Single sign-on: one OpenID Connect scheme per active provider row.
builder.Services.AddSingleton<IAuthenticationSchemeProvider, OidcSchemeProvider>();
// OidcProviderOptions configures each OpenID Connect scheme. TryAddEnumerable adds the framework's
// post-configure step only if that implementation is not already registered.
builder.Services.AddSingleton<IConfigureOptions<OpenIdConnectOptions>, OidcProviderOptions>();
builder.Services.TryAddEnumerable(ServiceDescriptor.Singleton<IPostConfigureOptions<OpenIdConnectOptions>, OpenIdConnectPostConfigureOptions>());
builder.Services.AddScoped<IAuthProviderService, AuthProviderService>();

// The extension points that resolve through DI, from every application part: the portal and its
// active plugins. (KPIs, reports, report access providers and permissions are found by scanning.)
var authentication = builder.Services.AddAuthentication();
// Only concrete classes in assembly parts are considered, and one class may register for several
// extension points.
foreach (var type in mvc.PartManager.ApplicationParts.OfType<AssemblyPart>().SelectMany(p => p.Types).Where(t => t.IsClass && !t.IsAbstract))
{
    if (typeof(IMenuProvider).IsAssignableFrom(type)) builder.Services.AddScoped(typeof(IMenuProvider), type);
    if (typeof(IClaimsAdditionProvider).IsAssignableFrom(type)) builder.Services.AddScoped(typeof(IClaimsAdditionProvider), type);
    // Each closed IPageExtension<T> that a class implements is registered separately, so one class
    // can extend several pages.
    foreach (var extension in type.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IPageExtension<>)))
    {
        builder.Services.AddScoped(extension, type);
    }
    // Auth plugins are created with their parameterless constructor and configured right away. The
    // provider they get is built from only the registrations made so far.
    if (typeof(IAuthPlugin).IsAssignableFrom(type))
    {
        ((IAuthPlugin)Activator.CreateInstance(type)!).Configure(authentication, builder.Services.BuildServiceProvider());
    }
}

var app = builder.Build();

// Outside Development, unhandled exceptions are handled by the /Home/Error action.
if (!app.Environment.IsDevelopment())
{
    app.UseExceptionHandler("/Home/Error");
}
// Runs before routing, so routes see the path without the language segment. The found language is
// kept in HttpContext.Items under UrlLanguage.ItemKey.
if (localization.Enabled && localization.UrlPrefix)
{
    var prefixes = UrlLanguage.PrefixLanguages(localization);
    app.Use((context, next) =>
    {
        var language = UrlLanguage.Strip(context.Request, prefixes);
        if (language != null)
        {
            context.Items[UrlLanguage.ItemKey] = language;
        }
        return next(context);
    });
}
app.UseStaticFiles();
// Files under node_modules are served at /lib, e.g. /lib/pkg/dist/a.js maps to
// node_modules/pkg/dist/a.js.
app.UseStaticFiles(new StaticFileOptions
{
    FileProvider = new PhysicalFileProvider(Path.Combine(app.Environment.ContentRootPath, "node_modules")),
    RequestPath = "/lib",
});
app.UseRouting();
// Every request has the schema deployed first; until a user exists, each goes to the install screen.
app.Use(async (context, next) =>
{
    // Paths at or below /Install are exempt, otherwise the redirect would loop. The redirect keeps
    // PathBase, so a language prefix survives it.
    if (!context.RequestServices.GetRequiredService<SystemEnrollmentService>().IsSystemInstalled()
        && !context.Request.Path.StartsWithSegments("/Install"))
    {
        context.Response.Redirect(context.Request.PathBase + "/Install");
        return;
    }
    await next(context);
});
app.UseSession();
// Authentication must run before authorization so permission checks see the signed-in user.
app.UseAuthentication();
if (localization.Enabled)
{
    app.UseRequestLocalization();
}
app.UseAuthorization();
// Runs after authorization, so it sees the authenticated user and only runs for requests that were
// allowed through.
app.UseMiddleware<StrongCredentialMiddleware>();

// The area route is mapped first, so a URL whose first segment names an existing area is not taken
// by the default route.
app.MapControllerRoute("areas", "{area:exists}/{controller=Home}/{action=Index}/{id?}");
app.MapControllerRoute("default", "{controller=Home}/{action=Index}/{id?}");
app.MapHub<NotificationHub>("/hubs/notifications");
app.MapHub<DashboardHub>("/hubs/dashboard");

app.Run();

public partial class Program { }
