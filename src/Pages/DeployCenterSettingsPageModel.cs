/*
 * Backs the deploy settings page: it reads API health, projects and notification channels through
 * DeployCenterAdminApiClient, runs a create/edit form for channels with inline validation, and
 * exports or imports a project's configuration bundle. OnInitializeAsync starts LoadAsync. Each
 * action sets a busy flag (Loading, BundleBusy or TestingChannelId) and calls the client. It maps
 * failures into Error, FormServerError, BundleStatus or TestResult, and after successful saves,
 * deletes and imports it refreshes state with LoadAsync. The channel form has to be opened by
 * BeginCreate or BeginEdit before CanSaveForm can be true; CreateChannelAsync and
 * UpdateChannelAsync call these themselves when needed. SelectedBundleProjectId chooses both the
 * project to export and the default project for a new channel.
 */
using System.Collections.Generic;
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Extensions.Configuration;
using BrinoRex.AI.Abstractions.Capabilities;
using BrinoRex.Blazor.Presentation;
using BrinoRex.DeployCenter.Admin.Services;

namespace BrinoRex.DeployCenter.Admin.Pages;

/// <summary>
/// Holds all view state for the page. Every public method that changes state ends with
/// NotifyChanged, including its early-return validation paths, so flags and messages reach the view
/// on every outcome.
/// </summary>
[SxAgentRoute("/admin/deploycenter/settings", DisplayName = "Deploy Center Settings")]
[SxAgentObject("Deploy Center Settings", Name = "deployCenterSettings", Description = "Deploy Center notification channels and read-only integrated API settings page object.")]
public sealed class DeployCenterSettingsPageModel : SxPageModel
{
    /// <summary>
    /// Channel kinds selectable in the channel form.
    /// </summary>
    public static readonly IReadOnlyList<string> ChannelKinds = new[] { "Email", "Webhook", "BrinoRexInbox" };

    /// <summary>
    /// Deployment events a channel can subscribe to.
    /// </summary>
    public static readonly IReadOnlyList<string> EventOptions =
        new[] { "Succeeded", "Failed", "Cancelled", "WaitingApproval", "Down", "Recovered", "StateRegressed", "Timeout" };

    /// <summary>
    /// Sample configurations that seed FormConfigJson for each kind via ConfigSampleOf. The
    /// FormKind setter compares the current buffer with these exact strings to tell an untouched
    /// sample from operator-typed configuration.
    /// </summary>
    internal const string EmailConfigSample = "{ \"host\": \"smtp.example.com\", \"port\": 587, \"from\": \"deploy@example.com\", \"to\": [ \"ops@example.com\" ] }";
    internal const string WebhookConfigSample = "{ \"url\": \"https://example.com/hooks/deploy\", \"headers\": { } }";
    internal const string BrinoRexInboxConfigSample = "{ \"baseUrl\": \"https://sync.example.com\", \"tokenUrl\": \"https://id.example.com/realms/brinorex/protocol/openid-connect/token\", \"clientId\": \"deploycenter-notifications\", \"appKey\": \"brinorex-admin\" }";

    /// <summary>
    /// Passed as the Domain of every agent action on this page.
    /// </summary>
    private const string Domain = "deploycenter-admin";
    /// <summary>
    /// A display label rather than a URL, shown when neither configuration key is set; TrimEnd in
    /// ResolveBaseUrl leaves it unchanged.
    /// </summary>
    private const string DefaultBaseUrl = "Integrated Admin API";

    private readonly DeployCenterAdminApiClient _api;
    /// <summary>
    /// Backing fields for the normalizing setters of FormKind and FormEvents. The constructor,
    /// BeginCreate and BeginEdit write _formKind directly, which skips the sample-reset logic and
    /// the NotifyChanged call in the setter.
    /// </summary>
    private string _formKind;
    private IReadOnlyList<string> _formEvents;

    /// <summary>
    /// Starts with a closed form and empty collections. FormProjectId stays Guid.Empty and
    /// FormConfigJson stays empty until BeginCreate or BeginEdit fills them.
    /// </summary>
    public DeployCenterSettingsPageModel(IConfiguration configuration, DeployCenterAdminApiClient apiClient)
    {
        _api = apiClient;
        // Resolved once here, because EngineBaseUrl has only a getter.
        EngineBaseUrl = ResolveBaseUrl(configuration);
        Channels = System.Array.Empty<DeployCenterNotificationChannel>();
        Projects = System.Array.Empty<DeployCenterProject>();
        BundleJson = "";
        BundleSettingsOverridesJson = "{}";
        BundleRequirements = System.Array.Empty<string>();
        FormName = "";
        _formKind = "Email";
        FormConfigJson = "";
        FormSecret = "";
        // A new form subscribes to Failed only; BeginCreate uses the same default.
        _formEvents = new List<string> { "Failed" };
        FormEnabled = true;
    }

    /// <summary>DeployCenter API endpoint shown in the Admin UI.</summary>
    [SxAgentState("DeployCenter API endpoint shown in the Admin UI")]
    public string EngineBaseUrl { get; }

    /// <summary>DeployCenter API health probe (reachability display on the connection card).</summary>
    [SxAgentState("DeployCenter API health probe (reachability display on the connection card)")]
    public DeployCenterHealthProbe? EngineHealth { get; private set; }

    /// <summary>
    /// Channels is replaced as a whole, by LoadAsync or by building a new list in
    /// ToggleChannelAsync, and is never changed in place.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays", Justification = "Low-volume UI view model property; BrinoRex serialization and AI panels require arrays.")]
    [SxAgentState("All notification channels (project, name, kind, subscribed events, enabled flag; never any secret value)")]
    public IReadOnlyList<DeployCenterNotificationChannel> Channels { get; private set; }

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays", Justification = "Low-volume UI view model property; BrinoRex serialization and AI panels require arrays.")]
    [SxAgentState("Projects available for portable configuration export")]
    public IReadOnlyList<DeployCenterProject> Projects { get; private set; }

    /// <summary>
    /// Also the default project of a new channel. LoadAsync moves it to the first listed project
    /// when it is empty or the project is no longer listed.
    /// </summary>
    [SxAgentState("Project selected for configuration bundle export")]
    public Guid SelectedBundleProjectId { get; set; }

    /// <summary>
    /// Receives the indented output of an export and is the input of an import, so the operator can
    /// edit it between the two.
    /// </summary>
    [SxAgentState("Portable Deploy Center bundle JSON; contains secret names but never secret values")]
    public string BundleJson { get; set; }

    /// <summary>
    /// Parsed only by TryParseSettingsOverrides during an import, and reset to "{}" whenever an
    /// export starts.
    /// </summary>
    [SxAgentIgnore("Optional import target settings are operator-entered structured input. They are not agent-readable because the free-form buffer must never become a path for secret values.")]
    public string BundleSettingsOverridesJson { get; set; }

    [SxAgentState("Validation error for the optional per-environment target settings override object")]
    public string? BundleSettingsOverridesError { get; private set; }

    /// <summary>
    /// Cleared at the start of both export and import, and filled only from the MissingSecrets of a
    /// successful import.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays", Justification = "Low-volume UI view model property; BrinoRex serialization and AI panels require arrays.")]
    [SxAgentState("Secret references still missing after the most recent bundle import")]
    public IReadOnlyList<string> BundleRequirements { get; private set; }

    [SxAgentState("Outcome message for the most recent bundle export or import")]
    public string? BundleStatus { get; private set; }

    /// <summary>
    /// Kept apart from Loading. During the reload at the end of an import, both are true until
    /// LoadAsync finishes.
    /// </summary>
    [SxAgentState("Whether bundle export or import is running")]
    public bool BundleBusy { get; private set; }

    [SxAgentState("Whether a request is currently running")]
    public bool Loading { get; private set; }

    [SxAgentState("Error message of the last failed request, null when it succeeded")]
    public string? Error { get; private set; }

    /// <summary>Outcome of the most recent channel test send, null until a test ran.</summary>
    [SxAgentState("Outcome of the most recent channel test send (channel, success flag, engine message)")]
    public DeployCenterChannelTestOutcome? TestResult { get; private set; }

    /// <summary>Id of the channel whose test send is currently in flight; null when none.</summary>
    [SxAgentState("Id of the channel whose test send is currently in flight; null when none")]
    public Guid? TestingChannelId { get; private set; }

    /// <summary>Id of the channel being edited in the form; null when the form is creating.</summary>
    [SxAgentState("Id of the channel being edited in the form; null when the form is creating a new channel")]
    public Guid? EditingId { get; private set; }

    /// <summary>
    /// Gates every inline validation property. While it is false they all return null and
    /// CanSaveForm is false.
    /// </summary>
    [SxAgentIgnore("Whether the channel dialog is open; view state")]
    public bool FormOpen { get; private set; }

    [SxAgentState("Name entered in the channel form")]
    public string FormName { get; set; }

    [SxAgentState("Project owning the notification channel in the form")]
    public Guid FormProjectId { get; set; }

    [SxAgentState("Channel kind selected in the form ('Email', 'Webhook', or 'BrinoRexInbox'; immutable when editing)")]
    public string FormKind
    {
        get => _formKind;
        set
        {
            // Matches the value case-insensitively and stores the canonical spelling; an unknown
            // or null value becomes Email. For example, "webhook" becomes "Webhook" and "sms"
            // becomes "Email".
            var normalized = ChannelKinds.FirstOrDefault(k => string.Equals(k, value, System.StringComparison.OrdinalIgnoreCase))
                             ?? ChannelKinds[0];
            // Re-selecting the current kind leaves the configuration buffer alone and sends no
            // notification.
            if (_formKind == normalized) return;
            // Reset the configuration buffer to the new kind's sample unless the
            // operator already typed their own configuration.
            var wasSample = string.IsNullOrWhiteSpace(FormConfigJson) || FormConfigJson == ConfigSampleOf(_formKind);
            // Has to run after wasSample is computed, because that check uses the sample of the
            // previous kind in _formKind.
            _formKind = normalized;
            // While a channel is being edited, its stored configuration is never replaced by a
            // sample, even if it equals one.
            if (!EditingId.HasValue && wasSample)
            {
                FormConfigJson = ConfigSampleOf(normalized);
            }

            NotifyChanged();
        }
    }

    [SxAgentState("Configuration JSON entered in the channel form (SMTP host/from/to or webhook url/headers; no secrets)")]
    public string FormConfigJson { get; set; }

    /// <summary>
    /// Cleared by BeginCreate, BeginEdit, CloseForm and every successful create or update. An empty
    /// buffer is sent as null.
    /// </summary>
    [SxAgentIgnore("Write-only channel secret buffer (SMTP password / bearer token); secret values must never be agent-readable")]
    public string FormSecret { get; set; }

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays", Justification = "Low-volume UI view model property; BrinoRex serialization and AI panels require arrays.")]
    [SxAgentState("Deployment events selected in the channel form (Succeeded, Failed, Cancelled, WaitingApproval)")]
    public IReadOnlyList<string> FormEvents
    {
        get => _formEvents;
        set
        {
            // A null list becomes empty. Each entry is mapped case-insensitively to its
            // EventOptions spelling, unknown entries are dropped, and duplicates collapse to the
            // first one in order. For example, ["failed", "FAILED", "Down", "bogus"] becomes
            // ["Failed", "Down"].
            _formEvents = (value ?? System.Array.Empty<string>())
                .Select(entry => EventOptions.FirstOrDefault(e => string.Equals(e, entry, System.StringComparison.OrdinalIgnoreCase)))
                .Where(entry => entry is not null)
                .Select(entry => entry!)
                .Distinct(System.StringComparer.Ordinal)
                .ToList();
            NotifyChanged();
        }
    }

    [SxAgentState("Whether the channel form's enabled switch is on")]
    public bool FormEnabled { get; set; }

    /// <summary>Inline validation error of the Name field; null when valid.</summary>
    [SxAgentState("Inline validation error of the channel form's Name field; null when valid")]
    public string? FormNameError => FormOpen && string.IsNullOrWhiteSpace(FormName)
        ? "Name is required."
        : null;

    /// <summary>Inline validation error of the configuration JSON; null when valid.</summary>
    [SxAgentState("Inline validation error of the channel form's configuration JSON; null when valid")]
    public string? FormConfigJsonError => FormOpen ? ValidateConfigJson(FormConfigJson) : null;

    /// <summary>Inline validation error of the event subscription; null when valid.</summary>
    [SxAgentState("Inline validation error of the channel form's event subscription; null when valid")]
    public string? FormEventsError => FormOpen && FormEvents.Count == 0
        ? "Select at least one event."
        : null;

    /// <summary>Inline error mapped from an engine ValidationProblem; null when valid.</summary>
    [SxAgentState("Inline error of the form mapped from an engine ValidationProblem; null when valid")]
    public string? FormServerError { get; private set; }

    /// <summary>
    /// FormServerError is not part of this check, so a server message from a failed save does not
    /// block the next save attempt.
    /// </summary>
    public bool CanSaveForm => FormOpen && FormProjectError == null && FormNameError == null
                                     && FormConfigJsonError == null && FormEventsError == null;

    /// <summary>Inline validation error of the project field; null when valid.</summary>
    [SxAgentState("Inline validation error of the notification channel project field; null when valid")]
    public string? FormProjectError => FormOpen && FormProjectId == Guid.Empty
        ? "Project is required."
        : null;

    protected override ValueTask OnInitializeAsync(SxPresentationModelContext context, CancellationToken cancellationToken)
    {
        // Not awaited, so initialization returns right away. LoadAsync sets Loading and calls
        // NotifyChanged before its first await, so the page already shows the loading state.
        _ = LoadAsync();
        return ValueTask.CompletedTask;
    }

    [SxAgentAction("Reload the Deploy Center settings: integrated API health and the notification channel list (channel secrets are write-only and never included)", Name = "load-settings", Domain = Domain, ReadOnly = true)]
    public async Task LoadAsync()
    {
        Loading = true;
        Error = null;
        NotifyChanged();

        try
        {
            var health = await _api.ReadHealthAsync().ConfigureAwait(false);
            EngineHealth = health;

            // Fetch projects for bundle export and the channel form
            var projectsResult = await _api.ListProjectsAsync().ConfigureAwait(false);
            if (projectsResult.Success && projectsResult.Value is not null)
            {
                Projects = projectsResult.Value;
                // Keeps a selection that is still listed. Otherwise it picks the first project, or
                // Guid.Empty when the list is empty.
                if (SelectedBundleProjectId == Guid.Empty || Projects.All(project => project.Id != SelectedBundleProjectId))
                {
                    SelectedBundleProjectId = Projects.FirstOrDefault()?.Id ?? Guid.Empty;
                }

                // Gives an open create form its default project once projects arrive, if it has
                // none yet; a project the operator already chose is kept.
                if (FormOpen && !EditingId.HasValue && FormProjectId == Guid.Empty)
                {
                    FormProjectId = SelectedBundleProjectId;
                }
            }

            // Fetch notification channels
            var channelsResult = await _api.ListNotificationChannelsAsync().ConfigureAwait(false);
            if (channelsResult.Success && channelsResult.Value is not null)
            {
                Channels = channelsResult.Value;
            }
            else
            {
                // On failure the previously loaded Channels stay in place.
                Error = DeployCenterApiErrors.ToMessage(channelsResult.Error, channelsResult.StatusCode);
            }
        }
        finally
        {
            // Clears Loading even if a client call throws.
            Loading = false;
            NotifyChanged();
        }
    }

    [SxAgentAction("Export a portable project configuration bundle with environment-key bindings and secret-name manifests; secret values are never exported", Name = "export-project-bundle", Domain = Domain, ReadOnly = true)]
    public async Task<bool> ExportProjectBundleAsync(Guid? projectId = null)
    {
        // An explicit projectId is exported without changing SelectedBundleProjectId.
        var selectedProjectId = projectId ?? SelectedBundleProjectId;
        if (selectedProjectId == Guid.Empty)
        {
            BundleStatus = "Select a project to export.";
            NotifyChanged();
            return false;
        }

        BundleBusy = true;
        BundleStatus = null;
        BundleRequirements = System.Array.Empty<string>();
        // Each export discards any target settings entered for a previous bundle.
        BundleSettingsOverridesJson = "{}";
        BundleSettingsOverridesError = null;
        NotifyChanged();

        try
        {
            var result = await _api.ExportProjectBundleAsync(selectedProjectId).ConfigureAwait(false);
            // An empty payload counts as a failure, and BundleJson keeps its earlier contents.
            if (!result.Success || string.IsNullOrWhiteSpace(result.Value))
            {
                BundleStatus = DeployCenterApiErrors.ToMessage(result.Error, result.StatusCode);
                return false;
            }

            // Parses and re-serializes the payload to indent it. Invalid JSON throws
            // JsonException, which is caught below; BundleJson then stays unchanged and the parser
            // message becomes the status.
            using var document = JsonDocument.Parse(result.Value);
            BundleJson = JsonSerializer.Serialize(document.RootElement, new JsonSerializerOptions { WriteIndented = true });
            BundleStatus = "Bundle exported.";
            return true;
        }
        catch (JsonException exception)
        {
            BundleStatus = exception.Message;
            return false;
        }
        finally
        {
            BundleBusy = false;
            NotifyChanged();
        }
    }

    /// <summary>
    /// Target settings are checked before any request is sent. Success reloads the page so that
    /// projects and channels reflect the import.
    /// </summary>
    [SxAgentAction("Import the portable configuration bundle in BundleJson; existing matching keys are updated and missing secret references are returned", Name = "import-project-bundle", Domain = Domain, Risk = global::BrinoRex.AI.Abstractions.BrinoRexToolRiskLevel.NeedsApproval)]
    public async Task<bool> ImportProjectBundleAsync()
    {
        if (string.IsNullOrWhiteSpace(BundleJson))
        {
            BundleStatus = "Bundle JSON is required.";
            NotifyChanged();
            return false;
        }

        BundleBusy = true;
        BundleStatus = null;
        BundleRequirements = System.Array.Empty<string>();
        BundleSettingsOverridesError = null;
        NotifyChanged();

        try
        {
            // Only the generic message goes to BundleStatus; the specific parse error goes to
            // BundleSettingsOverridesError.
            if (!TryParseSettingsOverrides(out var settingsOverrides, out var settingsError))
            {
                BundleSettingsOverridesError = settingsError;
                BundleStatus = "Target settings must be a JSON object keyed by environment.";
                return false;
            }

            var result = await _api.ImportProjectBundleAsync(BundleJson, settingsOverrides).ConfigureAwait(false);
            if (!result.Success || result.Value is null)
            {
                BundleStatus = DeployCenterApiErrors.ToMessage(result.Error, result.StatusCode);
                return false;
            }

            BundleRequirements = result.Value.MissingSecrets;
            BundleStatus = "Bundle imported.";
            // Reloads while BundleBusy is still true; the finally block clears it only after
            // LoadAsync returns.
            await LoadAsync().ConfigureAwait(false);
            return true;
        }
        finally
        {
            BundleBusy = false;
            NotifyChanged();
        }
    }

    /// <summary>
    /// Blank input succeeds with null overrides. Otherwise the root must be an object whose keys
    /// are non-blank environment names and whose values are objects; the first bad entry stops
    /// parsing with an error.
    /// </summary>
    private bool TryParseSettingsOverrides(out IReadOnlyDictionary<string, JsonObject>? settingsOverrides, out string? error)
    {
        settingsOverrides = null;
        error = null;
        if (string.IsNullOrWhiteSpace(BundleSettingsOverridesJson))
        {
            return true;
        }

        try
        {
            if (JsonNode.Parse(BundleSettingsOverridesJson) is not JsonObject root)
            {
                error = "Target settings must be a JSON object keyed by environment.";
                return false;
            }

            // The dictionary ignores case, unlike the parsed JsonObject. Keys "Prod" and "prod"
            // are both accepted, and the later one overwrites the earlier.
            var parsed = new Dictionary<string, JsonObject>(System.StringComparer.OrdinalIgnoreCase);
            foreach (var (environmentKey, value) in root)
            {
                if (string.IsNullOrWhiteSpace(environmentKey) || value is not JsonObject settings)
                {
                    error = "Each target settings entry must use an environment key and a JSON object value.";
                    return false;
                }

                // The value is cloned so it is detached from the parsed root, since a JsonNode can
                // belong to only one parent.
                parsed[environmentKey] = (JsonObject)settings.DeepClone();
            }

            // An empty object such as the default "{}" sends no overrides, exactly like blank
            // input.
            settingsOverrides = parsed.Count == 0 ? null : parsed;
            return true;
        }
        catch (JsonException)
        {
            // JsonNode.Parse reports malformed text as JsonException.
            error = "Target settings must be valid JSON.";
            return false;
        }
    }

    /// <summary>
    /// Opens the form for a new channel. The project comes from the bundle selection, otherwise the
    /// first project, otherwise Guid.Empty, and the last case shows FormProjectError. The kind is
    /// written to the field and its sample is set explicitly.
    /// </summary>
    public void BeginCreate()
    {
        EditingId = null;
        FormProjectId = SelectedBundleProjectId != Guid.Empty
            ? SelectedBundleProjectId
            : Projects.FirstOrDefault()?.Id ?? Guid.Empty;
        FormName = "";
        _formKind = ChannelKinds[0];
        FormConfigJson = ConfigSampleOf(_formKind);
        FormSecret = "";
        _formEvents = new List<string> { "Failed" };
        FormEnabled = true;
        FormServerError = null;
        FormOpen = true;
        NotifyChanged();
    }

    /// <summary>
    /// Looks the channel up only in the loaded Channels. When it is missing, the page-level Error
    /// is set and the form stays as it was.
    /// </summary>
    public bool BeginEdit(Guid id)
    {
        var channel = Channels.FirstOrDefault(c => c.Id == id);
        if (channel is null)
        {
            Error = "Channel not found.";
            NotifyChanged();
            return false;
        }

        EditingId = id;
        FormProjectId = channel.ProjectId ?? Guid.Empty;
        FormName = channel.Name;
        // Normalized like the FormKind setter but written to the field, so the stored
        // configuration set next is never replaced by a sample.
        _formKind = ChannelKinds.FirstOrDefault(k => string.Equals(k, channel.Kind, System.StringComparison.OrdinalIgnoreCase))
                    ?? ChannelKinds[0];
        // A channel without stored configuration gets an empty buffer, which FormConfigJsonError
        // reports as required.
        FormConfigJson = channel.ConfigJson ?? "";
        // Stored secrets are never loaded into the form, so an empty buffer here is sent as null
        // on save.
        FormSecret = "";
        FormEvents = channel.Events;
        FormEnabled = channel.IsEnabled;
        FormServerError = null;
        FormOpen = true;
        NotifyChanged();
        return true;
    }

    /// <summary>
    /// Other field values stay until the next BeginCreate or BeginEdit overwrites them.
    /// </summary>
    public void CloseForm()
    {
        FormOpen = false;
        // The edit target is dropped with the form, so a later update of the same channel loads it
        // again through BeginEdit.
        EditingId = null;
        FormSecret = "";
        FormServerError = null;
        NotifyChanged();
    }

    [SxAgentAction("Create a notification channel (kind 'Email', 'Webhook', or 'BrinoRexInbox', configuration JSON, subscribed events; an optional secret is write-only and never readable afterwards). Registers an outbound notification target", Name = "create-notification-channel", Domain = Domain, Risk = global::BrinoRex.AI.Abstractions.BrinoRexToolRiskLevel.NeedsApproval)]
    public async Task<bool> CreateChannelAsync(string? name = null, string? kind = null, string? configJson = null, IReadOnlyList<string>? events = null)
    {
        // Cleared even when an edit form is open, so that form's current values are submitted as a
        // new channel.
        EditingId = null;
        if (!FormOpen)
        {
            // Seeds default fields only when no form is open, so values already typed in an open
            // form are kept.
            BeginCreate();
        }

        // The kind is applied before configJson. A changed kind may swap in its sample, and an
        // explicit configJson then wins.
        ApplyFormOverrides(name, kind, configJson, events);
        // Validation failures return false here; the reasons are exposed through the inline error
        // properties.
        if (!CanSaveForm)
        {
            NotifyChanged();
            return false;
        }

        Loading = true;
        Error = null;
        FormServerError = null;
        NotifyChanged();

        try
        {
            // The name is trimmed only when sent; validation checks only that it is not blank.
            var result = await _api.CreateNotificationChannelAsync(
                FormProjectId,
                FormName.Trim(),
                FormKind,
                FormConfigJson,
                string.IsNullOrEmpty(FormSecret) ? null : FormSecret,
                FormEvents,
                FormEnabled).ConfigureAwait(false);

            if (!result.Success)
            {
                // The form stays open and keeps FormSecret, so the operator can correct the fields
                // and retry.
                ApplyServerErrors(result.Error, result.StatusCode);
                return false;
            }

            // EditingId is already null from the start of this method, so only the form and the
            // secret are reset.
            FormOpen = false;
            FormSecret = "";
            await LoadAsync().ConfigureAwait(false);
            return true;
        }
        finally
        {
            Loading = false;
            NotifyChanged();
        }
    }

    [SxAgentAction("Update a notification channel's name, configuration JSON, subscribed events, or enabled flag (kind is immutable; an omitted or empty secret keeps the current one)", Name = "update-notification-channel", Domain = Domain, Risk = global::BrinoRex.AI.Abstractions.BrinoRexToolRiskLevel.NeedsApproval)]
    public async Task<bool> UpdateChannelAsync(Guid? id = null, string? name = null, string? configJson = null, IReadOnlyList<string>? events = null, bool? enabled = null)
    {
        // An id that differs from the one being edited reloads the form from Channels, which
        // discards unsaved form changes. An unknown id returns false, and BeginEdit has already
        // set Error.
        if (id is Guid targetId && targetId != EditingId && !BeginEdit(targetId))
        {
            return false;
        }

        if (EditingId is not Guid editingId)
        {
            Error = "No channel is being edited.";
            NotifyChanged();
            return false;
        }

        // The kind is never overridden through this action; FormKind keeps the value BeginEdit
        // loaded.
        ApplyFormOverrides(name, null, configJson, events);
        if (enabled is bool enabledValue)
        {
            // Applied after the other overrides, so the flag is not tied to them.
            FormEnabled = enabledValue;
        }

        if (!CanSaveForm)
        {
            NotifyChanged();
            return false;
        }

        Loading = true;
        Error = null;
        FormServerError = null;
        NotifyChanged();

        try
        {
            // The project is sent along with every other field on each update, so the server
            // receives the whole form.
            var result = await _api.UpdateNotificationChannelAsync(
                editingId,
                FormProjectId,
                FormName.Trim(),
                FormKind,
                FormConfigJson,
                string.IsNullOrEmpty(FormSecret) ? null : FormSecret,
                FormEvents,
                FormEnabled).ConfigureAwait(false);

            if (!result.Success)
            {
                ApplyServerErrors(result.Error, result.StatusCode);
                return false;
            }

            FormOpen = false;
            // Cleared here as well, because a successful update ends the edit session.
            EditingId = null;
            FormSecret = "";
            await LoadAsync().ConfigureAwait(false);
            return true;
        }
        finally
        {
            Loading = false;
            NotifyChanged();
        }
    }

    [SxAgentAction("Enable or disable a notification channel (only the enabled flag changes; disabled channels send nothing)", Name = "toggle-notification-channel", Domain = Domain, Risk = global::BrinoRex.AI.Abstractions.BrinoRexToolRiskLevel.NeedsApproval)]
    public async Task<bool> ToggleChannelAsync(Guid id, bool? enabled = null)
    {
        var channel = Channels.FirstOrDefault(c => c.Id == id);
        if (channel is null)
        {
            Error = "Channel not found.";
            NotifyChanged();
            return false;
        }

        // A null argument flips the current flag; for example, a channel with IsEnabled true
        // becomes disabled.
        var target = enabled ?? !channel.IsEnabled;
        Error = null;

        try
        {
            var result = await _api.UpdateNotificationChannelAsync(
                id,
                channel.ProjectId ?? Guid.Empty,
                channel.Name,
                channel.Kind,
                channel.ConfigJson,
                null,
                channel.Events,
                target).ConfigureAwait(false);

            if (!result.Success || result.Value is null)
            {
                Error = DeployCenterApiErrors.ToMessage(result.Error, result.StatusCode);
                return false;
            }

            // Swaps in only the channel returned by the server instead of reloading, and leaves
            // every other entry as it was.
            Channels = Channels
                .Select(c => c.Id == id ? result.Value : c)
                .ToList();
            return true;
        }
        finally
        {
            NotifyChanged();
        }
    }

    [SxAgentAction("Send a real test notification through a channel using its stored configuration and secret", Name = "test-notification-channel", Domain = Domain, Risk = global::BrinoRex.AI.Abstractions.BrinoRexToolRiskLevel.Write)]
    public async Task<bool> TestChannelAsync(Guid id)
    {
        var channel = Channels.FirstOrDefault(c => c.Id == id);
        if (channel is null)
        {
            Error = "Channel not found.";
            NotifyChanged();
            return false;
        }

        TestingChannelId = id;
        Error = null;
        TestResult = null;
        NotifyChanged();

        try
        {
            var result = await _api.TestNotificationChannelAsync(id).ConfigureAwait(false);
            if (!result.Success || result.Value is null)
            {
                // A failed request still produces an outcome: success false, the client's error
                // message, and no receipt.
                TestResult = new DeployCenterChannelTestOutcome(id, channel.Name, false,
                    DeployCenterApiErrors.ToMessage(result.Error, result.StatusCode), null);
                return false;
            }

            // The engine's error message is preferred over the receipt detail. The return value is
            // the engine's success flag, so a request that was accepted but reports a failed send
            // returns false.
            TestResult = new DeployCenterChannelTestOutcome(id, channel.Name, result.Value.Success,
                result.Value.Error ?? result.Value.Receipt?.Detail, result.Value.Receipt);
            return result.Value.Success;
        }
        finally
        {
            TestingChannelId = null;
            NotifyChanged();
        }
    }

    [SxAgentAction("Delete a notification channel (its subscriptions stop notifying permanently)", Name = "delete-notification-channel", Domain = Domain, Risk = global::BrinoRex.AI.Abstractions.BrinoRexToolRiskLevel.NeedsApproval)]
    public async Task<bool> DeleteChannelAsync(Guid id)
    {
        Loading = true;
        Error = null;
        NotifyChanged();

        try
        {
            var result = await _api.DeleteNotificationChannelAsync(id).ConfigureAwait(false);
            if (!result.Success)
            {
                var deleteError = DeployCenterApiErrors.ToMessage(result.Error, result.StatusCode);
                // Reloads before setting Error, because LoadAsync clears Error when it starts.
                await LoadAsync().ConfigureAwait(false);
                Error = deleteError;
                return false;
            }

            await LoadAsync().ConfigureAwait(false);
            return true;
        }
        finally
        {
            Loading = false;
            NotifyChanged();
        }
    }

    /// <summary>
    /// Matching ignores case through ToLowerInvariant, and any other kind gets the Email sample.
    /// All shown callers pass an already normalized kind.
    /// </summary>
    internal static string ConfigSampleOf(string kind) => kind.ToLowerInvariant() switch
    {
        "webhook" => WebhookConfigSample,
        "brinorexinbox" => BrinoRexInboxConfigSample,
        _ => EmailConfigSample
    };

    /// <summary>
    /// Checks syntax only. Any JSON value, such as "[]" or "42", passes, and the fields expected
    /// for a kind are not checked.
    /// </summary>
    private static string? ValidateConfigJson(string configJson)
    {
        if (string.IsNullOrWhiteSpace(configJson))
        {
            return "Configuration JSON is required.";
        }

        try
        {
            using var document = JsonDocument.Parse(configJson);
            return null;
        }
        catch (JsonException)
        {
            return "Configuration must be valid JSON.";
        }
    }

    /// <summary>
    /// Null means leave the field unchanged, while an empty string is applied and then fails
    /// validation. Kind and events go through their normalizing setters.
    /// </summary>
    private void ApplyFormOverrides(string? name, string? kind, string? configJson, IReadOnlyList<string>? events)
    {
        if (name is not null) FormName = name;
        if (kind is not null) FormKind = kind;
        if (configJson is not null) FormConfigJson = configJson;
        if (events is not null) FormEvents = events;
    }

    private void ApplyServerErrors(string? errorBody, HttpStatusCode? statusCode)
    {
        // Validation messages are joined with spaces and shown in the form. If none can be parsed,
        // the generic message goes to the page-level Error instead.
        var errors = DeployCenterApiErrors.ParseValidationErrors(errorBody);
        FormServerError = errors.Count > 0 ? string.Join(" ", errors.Values) : null;
        if (FormServerError is null)
        {
            Error = DeployCenterApiErrors.ToMessage(errorBody, statusCode);
        }
    }

    /// <summary>
    /// Prefers DeployCenter:PublicBaseUrl, then DeployCenter:AdminBaseUrl, then the fixed label.
    /// Trailing slashes are trimmed, so a value ending in "/" or "//" loses them.
    /// </summary>
    private static string ResolveBaseUrl(IConfiguration configuration)
    {
        var baseUrl = configuration["DeployCenter:PublicBaseUrl"];
        if (string.IsNullOrWhiteSpace(baseUrl))
        {
            baseUrl = configuration["DeployCenter:AdminBaseUrl"];
        }

        return (string.IsNullOrWhiteSpace(baseUrl) ? DefaultBaseUrl : baseUrl).TrimEnd('/');
    }
}
