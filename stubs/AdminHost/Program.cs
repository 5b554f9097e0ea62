// Stand-in admin shell (a Blazor web app that loads the Deploy Center admin module and signs in a
// stand-in admin) and stand-in Deploy Center server (the REST API under api/deploycenter/, in memory,
// seeded from a JSON data file), in one program.
using AdminHost.Components;
using AdminHost.Server;
using BrinoRex.Admin.Modules;
using BrinoRex.Admin.Services;
using BrinoRex.Core.Identity;
using BrinoRex.DeployCenter.Admin;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseStaticWebAssets();

builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddBrinoRexDeployCenterAdmin();
builder.Services.AddSingleton<ICurrentUser>(new StandInCurrentUser("admin", "Administrator", ["admin"]));

// The module's API client reaches the Deploy Center server through the address the settings name.
var apiHandler = new SocketsHttpHandler();
var apiBase = new Uri(builder.Configuration["DeployCenter:ApiBaseUrl"] ?? "http://127.0.0.1:5080/");
builder.Services.AddScoped(_ => new AdminAuthorizedHttpClient(apiHandler, apiBase));

string seedFile = Path.Combine(builder.Environment.ContentRootPath, builder.Configuration["DeployCenter:SeedFile"] ?? "deploycenter-seed.json");
builder.Services.AddSingleton(_ => DeployCenterServerState.Load(seedFile));

var app = builder.Build();

app.UseAntiforgery();
app.MapStaticAssets();
app.MapDeployCenterApi();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode()
    .AddAdditionalAssemblies(app.Services.GetServices<IAdminModuleUi>().Select(m => m.PagesAssembly).Distinct().ToArray());

app.Run();

/// <summary>The program, visible to the tests' in-memory host.</summary>
public partial class Program;
