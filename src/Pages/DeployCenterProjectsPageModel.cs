using System.Net;
using System.Text.Json;
using BrinoRex.AI.Abstractions;
using BrinoRex.AI.Abstractions.Capabilities;
using BrinoRex.Blazor.Presentation;
using BrinoRex.DeployCenter.Admin.Services;

namespace BrinoRex.DeployCenter.Admin.Pages;

/// <summary>
/// List page object for deploy-center project management, with a create/edit form:
/// name, key, project type, description.
/// </summary>
[SxAgentObject("Deploy Center Projects", Name = "deployCenterProjects", Description = "Deployment project inventory admin list page object.")]
[SxAgentRoute("/admin/deploycenter/projects", DisplayName = "Deploy Center Projects")]
public sealed class DeployCenterProjectsPageModel : SxPageModel
{
    /// <summary>Capability domain id.</summary>
    private const string Domain = "deploycenter-admin";

    /// <summary>The selectable project types, in display order.</summary>
    public static readonly IReadOnlyList<string> ProjectTypes =
    [
        "Web",
        "Desktop",
        "Mobile",
        "Service"
    ];

    private readonly DeployCenterAdminApiClient _apiClient;
    private bool _showArchived;

    /// <summary>Creates the page object.</summary>
    public DeployCenterProjectsPageModel(DeployCenterAdminApiClient apiClient)
    {
        _apiClient = apiClient;
        Projects = Array.Empty<DeployCenterProject>();
        FormName = "";
        FormKey = "";
        // The form always starts on the first listed type, so the type selector never holds an
        // empty or unlisted value.
        FormProjectType = ProjectTypes[0];
        FormDescription = "";
    }

    /// <summary>All deployment projects (archived included).</summary>
    [SxAgentState("All deployment projects (id, name, key, project type, description, active flag), archived rows included")]
    public IReadOnlyList<DeployCenterProject> Projects { get; private set; }

    /// <summary>Whether archived projects are visible in the list; purely a client-side filter.</summary>
    [SxAgentState("Whether archived projects are visible in the list (a client-side filter; toggling sends no request)")]
    public bool ShowArchived
    {
        get => _showArchived;
        set
        {
            // Skipping an unchanged value avoids a redundant re-render from two-way bindings that
            // set the same value again.
            if (_showArchived == value)
            {
                return;
            }

            _showArchived = value;
            NotifyChanged();
        }
    }

    /// <summary>The projects currently shown: archived rows included only when <see cref="ShowArchived"/> is on.</summary>
    public IReadOnlyList<DeployCenterProject> VisibleProjects =>
        ShowArchived ? Projects : Projects.Where(p => p.IsActive).ToList();

    /// <summary>Whether a request is in flight.</summary>
    [SxAgentState("Whether a request is currently running")]
    public bool Loading { get; private set; }

    /// <summary>Error message of the last failed request, null when it succeeded.</summary>
    [SxAgentState("Error message of the last failed request, null when it succeeded")]
    public string? Error { get; private set; }

    /// <summary>Project id when editing an existing project; null while creating a new one.</summary>
    [SxAgentState("Id of the project being edited in the form; null when the form is creating a new project")]
    public Guid? EditingId { get; private set; }

    /// <summary>Whether the project dialog is open.</summary>
    [SxAgentIgnore("Whether the project dialog is open; view state")]
    public bool FormOpen { get; private set; }

    /// <summary>Form state: project name being entered.</summary>
    [SxAgentState("Name entered in the project form")]
    public string FormName { get; set; }

    /// <summary>Form state: project key being entered.</summary>
    [SxAgentState("Unique key entered in the project form")]
    public string FormKey { get; set; }

    /// <summary>Form state: project type selected in the project form.</summary>
    [SxAgentState("Project type selected in the project form (Web, Desktop, Mobile, Service)")]
    public string FormProjectType { get; set; }

    /// <summary>Form state: project description being entered.</summary>
    [SxAgentState("Description entered in the project form")]
    public string FormDescription { get; set; }

    /// <summary>Inline error shown under the form's Name field.</summary>
    [SxAgentState("Inline validation error of the project form's Name field; null when valid")]
    public string? FormNameError { get; private set; }

    /// <summary>Inline error shown under the form's Key field (required or duplicate key).</summary>
    [SxAgentState("Inline validation error of the project form's Key field (required / duplicate key); null when valid")]
    public string? FormKeyError { get; private set; }

    /// <inheritdoc />
    protected override ValueTask OnInitializeAsync(SxPresentationModelContext context, CancellationToken cancellationToken)
    {
        // The load is started and not awaited, so initialization completes at once while the
        // request runs; Loading, Error and Projects are published through NotifyChanged as it
        // progresses, and a failure surfaces through Error rather than here.
        LoadAsync();
        return ValueTask.CompletedTask;
    }

    /// <summary>Reloads the project list.</summary>
    [SxAgentAction("Reload the deployment project list (archived projects included; the show-archived switch filters client-side)", Name = "load-projects", Domain = Domain, ReadOnly = true)]
    public async Task LoadAsync()
    {
        Loading = true;
        Error = null;
        NotifyChanged();
        try
        {
            // Archived rows are always fetched so the ShowArchived switch can filter locally
            // through VisibleProjects without another request.
            var result = await _apiClient.ListProjectsAsync(includeArchived: true).ConfigureAwait(false);
            if (result.Success && result.Value is not null)
            {
                // On failure Projects is left unchanged, so the list keeps showing the last
                // successful load alongside the error.
                Projects = result.Value;
            }
            else
            {
                Error = DeployCenterApiErrors.ToMessage(result.Error, result.StatusCode);
            }
        }
        finally
        {
            Loading = false;
            NotifyChanged();
        }
    }

    /// <summary>Opens the form for creating a new project.</summary>
    public void BeginCreate()
    {
        EditingId = null;
        FormName = "";
        FormKey = "";
        FormProjectType = ProjectTypes[0];
        FormDescription = "";
        ClearFieldErrors();
        FormOpen = true;
        NotifyChanged();
    }

    /// <summary>
    /// Opens the form for editing the identified project. Returns false when the project is not in the loaded list.
    /// </summary>
    public bool BeginEdit(Guid id)
    {
        // Only the loaded list is searched, so a project created elsewhere since the last load is
        // reported as not found until the page reloads.
        DeployCenterProject? project = Projects.FirstOrDefault(p => p.Id == id);
        if (project is null)
        {
            Error = "Project not found.";
            NotifyChanged();
            return false;
        }

        EditingId = id;
        FormName = project.Name;
        FormKey = project.Key;
        // A stored type outside ProjectTypes is shown as the first type, so saving the form
        // without touching the type rewrites it to that value.
        FormProjectType = ProjectTypes.Contains(project.ProjectType)
            ? project.ProjectType
            : ProjectTypes[0];
        FormDescription = project.Description ?? "";
        ClearFieldErrors();
        FormOpen = true;
        NotifyChanged();
        return true;
    }

    /// <summary>Closes the form without saving.</summary>
    public void CloseForm()
    {
        FormOpen = false;
        EditingId = null;
        ClearFieldErrors();
        NotifyChanged();
    }

    /// <summary>Creates a project from the supplied fields, falling back to the current form state for any omitted field.</summary>
    [SxAgentAction("Create a deployment project (name, unique key, project type Web/Desktop/Mobile/Service, optional description)", Name = "create-project", Domain = Domain, Risk = BrinoRexToolRiskLevel.Medium)]
    public async Task<bool> CreateProjectAsync(string? name = null, string? key = null, string? projectType = null, string? description = null)
    {
        // Clearing EditingId makes this always a create, even when the form was opened for
        // editing; without it a later UpdateProjectAsync would target the previous project with
        // these values.
        EditingId = null;
        ApplyFormOverrides(name, key, projectType, description);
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
            // An empty id is sent because the server assigns the real one; new projects always
            // start active. A whitespace-only description is sent as null, while a non-blank one
            // keeps its surrounding whitespace, unlike name and key which are trimmed.
            var project = new DeployCenterProject(Guid.Empty, FormName.Trim(), FormKey.Trim(),
                string.IsNullOrWhiteSpace(FormDescription) ? null : FormDescription,
                FormProjectType, true);
            DeployCenterApiResult<DeployCenterProject> result = await _apiClient.CreateProjectAsync(project).ConfigureAwait(false);
            if (result.Success)
            {
                FormOpen = false;
                // LoadAsync clears Loading in its own finally before this finally runs, so Loading
                // drops to false once inside the reload and stays false afterwards.
                await LoadAsync().ConfigureAwait(false);
                return true;
            }

            // On failure the form stays open with the entered values so server field errors show
            // inline and the user can retry.
            ApplyServerErrors(result.Error, result.StatusCode);
            return false;
        }
        finally
        {
            Loading = false;
            NotifyChanged();
        }
    }

    /// <summary>
    /// Updates the identified project (defaulting to the current edit target), falling back to its current field values for any omitted field.
    /// </summary>
    [SxAgentAction("Update a deployment project's name, key, project type, or description (omitted values keep the current ones)", Name = "update-project", Domain = Domain, Risk = BrinoRexToolRiskLevel.Medium)]
    public async Task<bool> UpdateProjectAsync(Guid? id = null, string? name = null, string? key = null, string? projectType = null, string? description = null)
    {
        // An id that differs from the current edit target is loaded through BeginEdit first, which
        // resets every form field from the loaded row; overrides applied afterwards therefore fall
        // back to that row's values rather than whatever was left in the form. When the id is not
        // in the loaded list, BeginEdit sets Error and this returns false without a request.
        if (id is not null && id.Value != EditingId && !BeginEdit(id.Value))
        {
            return false;
        }

        // Reached when no id was supplied and no edit is in progress, for example after a
        // successful update or a create has cleared EditingId.
        if (EditingId is not { } targetId)
        {
            Error = "No project is being edited.";
            NotifyChanged();
            return false;
        }

        ApplyFormOverrides(name, key, projectType, description);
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
            DeployCenterApiResult<DeployCenterProject> result = await _apiClient.UpdateProjectAsync(
                targetId,
                FormName.Trim(),
                FormKey.Trim(),
                FormProjectType,
                string.IsNullOrWhiteSpace(FormDescription) ? null : FormDescription).ConfigureAwait(false);
            if (result.Success)
            {
                FormOpen = false;
                // EditingId is cleared only on success; on failure it stays set so a retry targets
                // the same project.
                EditingId = null;
                await LoadAsync().ConfigureAwait(false);
                return true;
            }

            ApplyServerErrors(result.Error, result.StatusCode);
            return false;
        }
        finally
        {
            Loading = false;
            NotifyChanged();
        }
    }

    /// <summary>Archives the identified project.</summary>
    [SxAgentAction("Archive a deployment project, hiding it from the default list (irreversible: the engine has no unarchive endpoint)", Name = "archive-project", Domain = Domain, Risk = BrinoRexToolRiskLevel.High)]
    public async Task<bool> ArchiveProjectAsync(Guid id)
    {
        // Archiving runs without confirmation or form state; the reload afterwards refreshes the
        // active flag, so the row disappears from VisibleProjects unless ShowArchived is on.
        Loading = true;
        Error = null;
        NotifyChanged();
        try
        {
            DeployCenterApiResult result = await _apiClient.ArchiveProjectAsync(id).ConfigureAwait(false);
            if (!result.Success)
            {
                // On failure the list is not reloaded and the row keeps its previous state.
                Error = DeployCenterApiErrors.ToMessage(result.Error, result.StatusCode);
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

    /// <summary>Copies the supplied values into the form fields, leaving any null argument's current value unchanged.</summary>
    private void ApplyFormOverrides(string? name, string? key, string? projectType, string? description)
    {
        if (name is not null)
        {
            FormName = name;
        }

        if (key is not null)
        {
            FormKey = key;
        }

        if (projectType is not null)
        {
            FormProjectType = projectType;
        }

        if (description is not null)
        {
            FormDescription = description;
        }
    }

    /// <summary>Validates the form fields locally: sets inline errors for blank Name or Key; clamps an unknown project type back to the first value; returns whether the form is valid.</summary>
    private bool ValidateForm()
    {
        // Both errors are recomputed on every call, so a field fixed since the last attempt has
        // its earlier error cleared, including one set by the server.
        FormNameError = string.IsNullOrWhiteSpace(FormName) ? "Name is required." : null;
        FormKeyError = string.IsNullOrWhiteSpace(FormKey) ? "Key is required." : null;
        // An unknown type is silently replaced rather than reported, so validation never fails on
        // the type alone; a caller passing an unlisted type gets the first one saved.
        if (!ProjectTypes.Contains(FormProjectType))
        {
            FormProjectType = ProjectTypes[0];
        }

        return FormNameError is null && FormKeyError is null;
    }

    /// <summary>Routes server validation feedback to the matching form fields, or to <see cref="Error"/> when no per-field key is recognized.</summary>
    private void ApplyServerErrors(string? errorBody, HttpStatusCode? statusCode)
    {
        IReadOnlyDictionary<string, string> fieldErrors = DeployCenterApiErrors.ParseValidationErrors(errorBody);
        // Only the name and key entries map to inline errors; other keys are shown only when
        // neither of those is present, joined with spaces into Error. When name or key is present,
        // the remaining entries are dropped.
        if (fieldErrors.Count > 0)
        {
            FormNameError = fieldErrors.GetValueOrDefault("name");
            FormKeyError = fieldErrors.GetValueOrDefault("key");
            if (FormNameError is null && FormKeyError is null)
            {
                Error = string.Join(" ", fieldErrors.Values);
            }
        }
        else
        {
            // No recognizable validation body, for example a network or server failure, so the
            // status code and body become a general message.
            Error = DeployCenterApiErrors.ToMessage(errorBody, statusCode);
        }
    }

    /// <summary>Clears any inline validation errors.</summary>
    private void ClearFieldErrors()
    {
        FormNameError = null;
        FormKeyError = null;
    }
}
