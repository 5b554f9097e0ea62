using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using BrinoRex.AI.Abstractions;
using BrinoRex.AI.Abstractions.Capabilities;
using BrinoRex.Blazor.Presentation;
using BrinoRex.DeployCenter.Admin.Services;

namespace BrinoRex.DeployCenter.Admin.Pages;

/// <summary>Presentation model for the service-monitor admin <c>List</c> page (not a details form — the
/// list and its CRUD dialog share this model). It calls the engine through
/// <see cref="DeployCenterAdminApiClient"/>, keeps the last-fetched <see cref="DeployCenterMonitor"/>s in
/// state, runs <see cref="SxAgentActionAttribute"/>-marked CRUD actions (so shell/browser agents can drive the
/// same code as the UI), and notifies on every state change. Probe results (status, summary, latency,
/// uptime) are engine-computed and read-only — the page never probes a service itself.</summary>
[SxAgentRoute("/admin/deploycenter/monitors", DisplayName = "Deploy Center Monitors")]
[SxAgentObject(
    "Deploy Center Monitors", Name = "deployCenterMonitors",
    Description = "Service monitor admin list: create/edit/toggle/delete monitors and read their last probe results.")]
public sealed class DeployCenterMonitorsPageModel : SxPageModel
{
    private DeployCenterAdminApiClient apiClient;
    private const string Domain = "deploycenter-admin";

    /// <summary>
    /// Seed text for a new monitor's probes field; the zero pipeline id only shows the shape and
    /// carries no meaning.
    /// </summary>
    public const string ProbesExample = """
        {
          "probes": [
            { "kind": "http", "required": true, "url": "https://example/health", "timeoutSeconds": 3 },
            { "kind": "ssh.process", "required": false, "pipelineId": "00000000-0000-0000-0000-000000000000", "stepOrder": 5, "processPattern": "nginx", "timeoutSeconds": 5 }
          ]
        }
        """;

    private List<DeployCenterMonitor> _monitors;
    private readonly HashSet<Guid> _expandedIds;

    public DeployCenterMonitorsPageModel(DeployCenterAdminApiClient apiClient)
    {
        this.apiClient = apiClient;
        _monitors = new List<DeployCenterMonitor>();
        _expandedIds = new HashSet<Guid>();
        FormName = string.Empty;
        FormEnabled = true;
        FormProbesJson = string.Empty;
    }

    /// <summary>The service monitors with their latest probe results (engine-computed, read-only).</summary>
    [SxAgentState("All service monitors with their last probe results (status, summary, latency, uptime); results are engine-computed and read-only here")]
    public IReadOnlyList<DeployCenterMonitor> Monitors => _monitors;

    /// <summary>Ids of the rows whose <c>LastDetailsJson</c> area is expanded.</summary>
    [SxAgentState("Ids of the rows whose last-details area is expanded")]
    public IReadOnlyCollection<Guid> ExpandedIds => _expandedIds;

    /// <summary>Whether a request is currently running.</summary>
    [SxAgentState("Whether a request is currently running")]
    public bool Loading { get; private set; }

    /// <summary>Error message of the last failed request (<see langword="null"/> when it succeeded).</summary>
    [SxAgentState("Error message of the last failed request, null when it succeeded")]
    public string? Error { get; private set; }

    /// <summary>Maps <see cref="DeployCenterMonitorStatus"/> (name or numeric value) to its display name.</summary>
    public static string StatusName(string? status) => (status ?? string.Empty) switch
    {
        "Up" or "1" => "Up",
        "Degraded" or "2" => "Degraded",
        "Down" or "3" => "Down",
        _ => "Unknown"
    };

    /// <inheritdoc />
    protected override ValueTask OnInitializeAsync(SxPresentationModelContext context, CancellationToken cancellationToken)
    {
        // Fire-and-forget so initialization returns at once; LoadAsync reports failures through
        // Error and NotifyChanged rather than throwing here.
        _ = LoadAsync();
        return ValueTask.CompletedTask;
    }

    /// <summary>Loads the service monitor list (with their last probe results) from the engine; after a
    /// reload, expansions of rows that no longer exist are dropped.</summary>
    [SxAgentAction(
        "Reload the service monitor list with the latest engine-computed probe results (the page never probes services itself)",
        Name = "load-monitors", Domain = Domain, ReadOnly = true)]
    public async Task LoadAsync()
    {
        Loading = true;
        Error = null;
        NotifyChanged();
        try
        {
            var result = await apiClient.ListMonitorsAsync().ConfigureAwait(false);
            if (result.Success && result.Value is not null)
            {
                _monitors = result.Value;
                // Drops expansion ids whose monitor vanished from the reloaded list, so
                // ExpandedIds only ever names loaded rows.
                _expandedIds.RemoveWhere(id => _monitors.All(m => m.Id != id));
            }
            else
            {
                // On failure the previous list is kept, so the page keeps showing the last good
                // data next to the error.
                Error = DeployCenterApiErrors.ToMessage(result.Error, result.StatusCode);
            }
        }
        finally
        {
            // Runs in finally so Loading is cleared and the UI re-rendered even when the request
            // throws.
            Loading = false;
            NotifyChanged();
        }
    }

    /// <summary>Whether the last-details JSON area of the given row is expanded.</summary>
    public bool IsExpanded(Guid monitorId) => _expandedIds.Contains(monitorId);

    /// <summary>Toggles the last-details JSON area of the given row.</summary>
    public void ToggleExpanded(Guid monitorId)
    {
        // HashSet.Add returns false when the id is already present, which is the signal to
        // collapse instead of expand.
        if (!_expandedIds.Add(monitorId))
        {
            _expandedIds.Remove(monitorId);
        }

        NotifyChanged();
    }

    // ---------------------------------------------------------------------------------------------
    // Monitor dialog state (create / edit).
    // ---------------------------------------------------------------------------------------------

    /// <summary>Id of the monitor being edited in the form (<see langword="null"/> = creating a new monitor).</summary>
    [SxAgentState("Id of the monitor being edited in the form; null when the form is creating a new monitor")]
    public Guid? EditingId { get; private set; }

    /// <summary>Whether the monitor dialog is open (UI view state).</summary>
    [SxAgentIgnore("Whether the monitor dialog is open; view state")]
    public bool FormOpen { get; private set; }

    /// <summary>Name entered in the monitor form (max 200 characters).</summary>
    [SxAgentState("Name entered in the monitor form (max 200 characters)")]
    public string FormName { get; set; }

    /// <summary>Whether the monitor is enabled in the form (new monitors default to enabled).</summary>
    [SxAgentState("Whether the monitor is enabled in the form (new monitors default to enabled)")]
    public bool FormEnabled { get; set; }

    /// <summary>Probes JSON document entered in the monitor form; never contains secrets (SSH credentials
    /// are referenced via <c>pipelineId</c>/<c>stepOrder</c>).</summary>
    [SxAgentState("Probes JSON document entered in the monitor form; never contains secrets (SSH credentials are referenced via pipelineId/stepOrder)")]
    public string FormProbesJson { get; set; }

    /// <summary>Inline validation error of the form's <c>Name</c> field (<see langword="null"/> when valid).</summary>
    [SxAgentState("Inline validation error of the form's Name field; null when valid")]
    public string? FormNameError { get; private set; }

    /// <summary>Inline validation error of the form's probes JSON field (<see langword="null"/> when valid).</summary>
    [SxAgentState("Inline validation error of the form's probes JSON field; null when valid")]
    public string? FormProbesError { get; private set; }

    /// <summary>Whether the monitor form can be submitted (name present and at most 200 characters, probes
    /// JSON present and valid).</summary>
    [SxAgentState("Whether the monitor form can be submitted (name present and at most 200 characters, probes JSON present and valid)")]
    public bool CanSaveForm =>
        !string.IsNullOrWhiteSpace(FormName) && FormName.Trim().Length <= 200 &&
        !string.IsNullOrWhiteSpace(FormProbesJson) && IsValidJson(FormProbesJson);

    /// <summary>Opens the monitor dialog for creating a new monitor with the probes example JSON, enabled by
    /// default, and no inline errors.</summary>
    public void BeginCreate()
    {
        EditingId = null;
        FormName = string.Empty;
        FormEnabled = true;
        FormProbesJson = ProbesExample;
        ClearFieldErrors();
        FormOpen = true;
        NotifyChanged();
    }

    /// <summary>Opens the monitor dialog with the given row's values so it can be edited; returns
    /// <see langword="false"/> (and sets <see cref="Error"/>) when the monitor isn't loaded on the
    /// page.</summary>
    public bool BeginEdit(Guid id)
    {
        var monitor = _monitors.FirstOrDefault(m => m.Id == id);
        if (monitor is null)
        {
            Error = "Monitor not found.";
            NotifyChanged();
            return false;
        }

        EditingId = id;
        FormName = monitor.Name;
        FormEnabled = monitor.IsEnabled;
        FormProbesJson = monitor.ProbesJson;
        ClearFieldErrors();
        FormOpen = true;
        NotifyChanged();
        return true;
    }

    /// <summary>Closes the monitor dialog without writing anything.</summary>
    public void CloseForm()
    {
        FormOpen = false;
        EditingId = null;
        ClearFieldErrors();
        NotifyChanged();
    }

    /// <summary>Creates a new service monitor (the engine itself checks and evaluates it afterwards, so
    /// the row stays <c>Unknown</c> until the engine worker probes it): validates <see cref="FormName"/>
    /// (required, ≤200 chars) and <see cref="FormProbesJson"/> (required, valid JSON), POSTs, and on
    /// success closes the dialog and appends the new monitor.</summary>
    [SxAgentAction(
        "Create a service monitor (name, probes JSON without secrets, optional enabled flag; new monitors stay Unknown until the engine worker checks them)",
        Name = "create-monitor", Domain = Domain, Risk = BrinoRexToolRiskLevel.Moderate)]
    public async Task<bool> CreateMonitorAsync(string? name = null, string? probesJson = null, bool? enabled = null)
    {
        // Clearing EditingId first keeps a create call from an agent from being treated as an edit
        // of whatever row was open.
        EditingId = null;
        // Only non-null arguments overwrite the form, so an agent may pass some fields and keep
        // the rest as typed in the UI.
        ApplyFormOverrides(name, probesJson, enabled);
        // Validation runs locally before any request; on failure only the inline field errors
        // change and no call is made.
        if (!ValidateForm())
        {
            NotifyChanged();
            return false;
        }

        Loading = true;
        Error = null;
        NotifyChanged();
        try
        {
            // The name is trimmed before sending, matching the 200-character check, which also
            // measures the trimmed name.
            var result = await apiClient.CreateMonitorAsync(FormName.Trim(), FormEnabled, FormProbesJson).ConfigureAwait(false);
            if (!result.Success || result.Value is null)
            {
                ApplyServerErrors(result.Error, result.StatusCode);
                return false;
            }

            FormOpen = false;
            // The engine's returned monitor is appended without a reload, so it shows with
            // whatever status the engine returned.
            _monitors.Add(result.Value);
            return true;
        }
        finally
        {
            Loading = false;
            NotifyChanged();
        }
    }

    /// <summary>Updates an existing service monitor (same validation and error handling as
    /// <see cref="CreateMonitorAsync"/>), identified by <paramref name="id"/> or by the monitor currently
    /// being edited when <paramref name="id"/> is <see langword="null"/>; on success the engine's updated
    /// monitor (probe results untouched) replaces the row, the dialog closes, and editing ends.</summary>
    [SxAgentAction(
        "Update a service monitor's name, enabled flag, or probes JSON (omitted values keep the current ones; the engine's probe results are untouched)",
        Name = "update-monitor", Domain = Domain, Risk = BrinoRexToolRiskLevel.Moderate)]
    public async Task<bool> UpdateMonitorAsync(Guid? id = null, string? name = null, string? probesJson = null, bool? enabled = null)
    {
        Guid monitorId;
        if (id is Guid fromId)
        {
            monitorId = fromId;
            // When an agent names a different monitor, BeginEdit loads its current values into the
            // form first, so omitted arguments keep that monitor's stored values; it fails if the
            // id is not in the loaded list.
            if (monitorId != EditingId && !BeginEdit(fromId))
            {
                return false;
            }
        }
        else if (EditingId is Guid editingId)
        {
            monitorId = editingId;
        }
        else
        {
            Error = "No monitor is being edited.";
            NotifyChanged();
            return false;
        }

        // Overrides are applied after BeginEdit, otherwise BeginEdit would overwrite them with the
        // stored values.
        ApplyFormOverrides(name, probesJson, enabled);
        if (!ValidateForm())
        {
            NotifyChanged();
            return false;
        }

        Loading = true;
        Error = null;
        NotifyChanged();
        try
        {
            var result = await apiClient.UpdateMonitorAsync(monitorId, FormName.Trim(), FormEnabled, FormProbesJson).ConfigureAwait(false);
            if (!result.Success || result.Value is null)
            {
                ApplyServerErrors(result.Error, result.StatusCode);
                return false;
            }

            // EditingId is cleared only on success; on failure the dialog stays open with the same
            // id so a retry targets the same monitor.
            ReplaceRow(result.Value);
            FormOpen = false;
            EditingId = null;
            return true;
        }
        finally
        {
            Loading = false;
            NotifyChanged();
        }
    }

    /// <summary>Toggles a service monitor's <c>enabled</c> flag (the engine inverts it and returns the
    /// updated monitor; its probe results are untouched); the row is updated in place.</summary>
    [SxAgentAction(
        "Toggle a service monitor's enabled flag (the engine inverts it and returns the updated monitor)",
        Name = "toggle-monitor", Domain = Domain, Risk = BrinoRexToolRiskLevel.Moderate)]
    public async Task<bool> ToggleMonitorAsync(Guid id)
    {
        Loading = true;
        Error = null;
        NotifyChanged();
        try
        {
            var result = await apiClient.ToggleMonitorAsync(id).ConfigureAwait(false);
            if (!result.Success || result.Value is null)
            {
                // Toggle has no form, so server errors go to the page header rather than to field
                // errors.
                Error = DeployCenterApiErrors.ToMessage(result.Error, result.StatusCode);
                return false;
            }

            ReplaceRow(result.Value);
            return true;
        }
        finally
        {
            Loading = false;
            NotifyChanged();
        }
    }

    /// <summary>Deletes a service monitor (and, on the backend, its last probe results; the engine stops
    /// probing it); on success the row is removed from the page.</summary>
    [SxAgentAction(
        "Delete a service monitor together with its last probe results (irreversible)",
        Name = "delete-monitor", Domain = Domain, Risk = BrinoRexToolRiskLevel.Destructive)]
    public async Task<bool> DeleteMonitorAsync(Guid id)
    {
        Loading = true;
        Error = null;
        NotifyChanged();
        try
        {
            var result = await apiClient.DeleteMonitorAsync(id).ConfigureAwait(false);
            if (result.Success)
            {
                _monitors.RemoveAll(m => m.Id == id);
                _expandedIds.Remove(id);
                return true;
            }

            // The message is captured before reloading because LoadAsync resets Error to null at
            // its start.
            var message = DeployCenterApiErrors.ToMessage(result.Error, result.StatusCode);
            // A 404 means the row is already gone on the server, so the list is refreshed to drop
            // stale rows; the error is still shown afterwards.
            if (result.StatusCode == HttpStatusCode.NotFound)
            {
                await LoadAsync().ConfigureAwait(false);
            }

            Error = message;
            return false;
        }
        finally
        {
            Loading = false;
            NotifyChanged();
        }
    }

    /// <summary>
    /// Falls back to appending when the id is not loaded, so a successful update or toggle is never
    /// lost from the page.
    /// </summary>
    private void ReplaceRow(DeployCenterMonitor monitor)
    {
        var index = _monitors.FindIndex(m => m.Id == monitor.Id);
        if (index >= 0)
        {
            _monitors[index] = monitor;
        }
        else
        {
            _monitors.Add(monitor);
        }
    }

    /// <summary>
    /// A null argument means keep the current form value; an empty string still overwrites and then
    /// fails validation.
    /// </summary>
    private void ApplyFormOverrides(string? name, string? probesJson, bool? enabled)
    {
        if (name is not null)
        {
            FormName = name;
        }

        if (probesJson is not null)
        {
            FormProbesJson = probesJson;
        }

        if (enabled is bool value)
        {
            FormEnabled = value;
        }
    }

    /// <summary>
    /// Sets both field errors in one pass so every problem shows at once, not just the first one.
    /// </summary>
    private bool ValidateForm()
    {
        // Example: a name of 205 characters with 10 surrounding spaces trims to 195 and passes.
        FormNameError = string.IsNullOrWhiteSpace(FormName) ? "Name is required."
                        : FormName.Trim().Length > 200 ? "Name is too long."
                        : null;
        FormProbesError = string.IsNullOrWhiteSpace(FormProbesJson) ? "Probes JSON is required."
                          : !IsValidJson(FormProbesJson) ? "Invalid JSON format."
                          : null;
        return FormNameError is null && FormProbesError is null;
    }

    private void ClearFieldErrors()
    {
        FormNameError = null;
        FormProbesError = null;
    }

    /// <summary>Applies a failed submit result: the server's <c>name</c> / <c>probesjson</c> validation keys
    /// become inline field errors; anything else becomes a single error header.</summary>
    private void ApplyServerErrors(string? errorBody, HttpStatusCode? statusCode)
    {
        // Validation keys are matched in lower case as "name" and "probesjson"; other keys never
        // reach the inline fields.
        var fieldErrors = DeployCenterApiErrors.ParseValidationErrors(errorBody);
        if (fieldErrors.Count > 0)
        {
            FormNameError = fieldErrors.GetValueOrDefault("name");
            FormProbesError = fieldErrors.GetValueOrDefault("probesjson");
            // When the server rejects only fields the form does not show, their messages are
            // joined into the header so they are not silently lost.
            if (FormNameError is null && FormProbesError is null)
            {
                Error = string.Join(" ", fieldErrors.Values);
            }
        }
        else
        {
            Error = DeployCenterApiErrors.ToMessage(errorBody, statusCode);
        }
    }

    /// <summary>
    /// Checks only that the text parses as JSON; the probes shape is left to the server, whose
    /// field errors come back through ApplyServerErrors.
    /// </summary>
    private static bool IsValidJson(string text)
    {
        try
        {
            // The parsed document is disposed at once because only the parse result matters.
            using var document = JsonDocument.Parse(text);
            return true;
        }
        catch (JsonException)
        {
            return false;
        }
    }
}
