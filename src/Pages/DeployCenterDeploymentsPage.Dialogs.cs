/*
 * Renders the deployments page's modal forms: the trigger form and the prompts for cancel, retry,
 * retry from step, retry of failed jobs, approve and reject. The six prompts go through
 * ConfirmDialog, which builds title, body and button texts from a localization key prefix, adds
 * optional extra content and lays out its buttons with DialogButtons. The trigger form uses
 * DialogButtons directly. Each prompt receives a close action that clears the page flag showing
 * it. The three retry prompts call SyncAddress after their model call. _retryStepOrder is shared
 * between OpenRetryFromStepDialog, the step picker and the retry-from-step confirm.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using BrinoRex.Blazor.Components;
using BrinoRex.DeployCenter.Admin.Services;

namespace BrinoRex.DeployCenter.Admin.Pages;

/// <summary>
/// Deployments page: the trigger form and the confirmations of the selected execution's actions.
/// Each renders only while its flag is set; confirming clears the flag before the model call.
/// </summary>
public partial class DeployCenterDeploymentsPage
{
    /// <summary>
    /// Project → pipeline → note. The model cascades the pipelines of the chosen project; on success
    /// it reloads the list and opens the new execution, whose id then goes into the address.
    /// </summary>
    private RenderFragment TriggerDialog(DeployCenterDeploymentsPageModel model) => dialog =>
    {
        // Open is always true here; whether the dialog is shown depends on the page rendering this
        // fragment, and OpenChanged writes the dialog's reported state back into _showTrigger.
        dialog.OpenComponent<SxDialog>(0);
        dialog.AddComponentParameter(1, "Open", true);
        dialog.AddComponentParameter(2, "OpenChanged", EventCallback.Factory.Create<bool>(this, open => _showTrigger = open));
        dialog.AddComponentParameter(3, "Title", L["DeployCenterAdmin.Deployments.Trigger.Title"]);
        dialog.AddComponentParameter(4, "ChildContent", (RenderFragment)(body =>
        {
            body.OpenComponent<SxStack>(0);
            body.AddComponentParameter(1, "Orientation", StackOrientation.Vertical);
            body.AddComponentParameter(2, "Gap", ControlSize.Medium);
            body.AddComponentParameter(3, "Style", "min-width: 26rem;");
            body.AddComponentParameter(4, "ChildContent", (RenderFragment)(form =>
            {
                form.AddContent(0, FieldLabel(L["DeployCenterAdmin.Deployments.Trigger.Project"]));
                form.OpenComponent<SxSelect<Guid?>>(1);
                // Options are project ids; LabelSelector looks up each id's name and shows an
                // empty label for an id no longer in the list.
                form.AddComponentParameter(2, "Options", model.Projects.Select(p => (Guid?)p.Id));
                form.AddComponentParameter(3, "Value", model.TriggerProjectId);
                form.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, model.SetTriggerProjectAsync));
                form.AddComponentParameter(5, "LabelSelector", new Func<Guid?, string>(id => model.Projects.FirstOrDefault(p => p.Id == id)?.Name ?? ""));
                form.AddComponentParameter(6, "AriaLabel", L["DeployCenterAdmin.Deployments.Trigger.Project"]);
                form.CloseComponent();

                form.AddContent(7, FieldLabel(L["DeployCenterAdmin.Deployments.Trigger.Pipeline"]));
                form.OpenComponent<SxSelect<Guid?>>(8);
                // The pipeline options come from the model's TriggerPipelines for the chosen
                // project.
                form.AddComponentParameter(9, "Options", model.TriggerPipelines.Select(p => (Guid?)p.Id));
                form.AddComponentParameter(10, "Value", model.TriggerPipelineId);
                form.AddComponentParameter(11, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, model.SetTriggerPipeline));
                form.AddComponentParameter(12, "LabelSelector", new Func<Guid?, string>(id => model.TriggerPipelines.FirstOrDefault(p => p.Id == id)?.Name ?? ""));
                form.AddComponentParameter(13, "AriaLabel", L["DeployCenterAdmin.Deployments.Trigger.Pipeline"]);
                form.CloseComponent();

                form.OpenComponent<SxTextArea>(14);
                form.AddComponentParameter(15, "Value", model.TriggerNote);
                // A null value from the text area is stored as an empty string, so TriggerNote
                // stays non-null.
                form.AddComponentParameter(16, "ValueChanged", EventCallback.Factory.Create<string?>(this, v => model.TriggerNote = v ?? ""));
                form.AddComponentParameter(17, "Immediate", true);
                form.AddComponentParameter(18, "Rows", 2);
                form.AddComponentParameter(19, "Placeholder", L["DeployCenterAdmin.Deployments.Trigger.Note"]);
                form.AddComponentParameter(20, "AriaLabel", L["DeployCenterAdmin.Deployments.Trigger.Note"]);
                form.CloseComponent();

                // The model's trigger error shows above the buttons only while it is set.
                if (model.TriggerError is not null)
                {
                    form.OpenComponent<SxMessageBar>(21);
                    form.AddComponentParameter(22, "Intent", MessageIntent.Error);
                    form.AddComponentParameter(23, "ChildContent", (RenderFragment)(text => text.AddContent(0, model.TriggerError)));
                    form.CloseComponent();
                }

                // Submit is disabled while a trigger is in progress or no pipeline is chosen, and
                // the confirm relies on that when it reads TriggerPipelineId!.Value.
                form.AddContent(24, DialogButtons(
                    L["DeployCenterAdmin.Deployments.Trigger.Cancel"], "Close the trigger deployment dialog", () => _showTrigger = false,
                    L["DeployCenterAdmin.Deployments.Trigger.Submit"], "Trigger the deployment", warn: false,
                    disabled: model.TriggerBusy || model.TriggerPipelineId is null,
                    confirm: async () =>
                    {
                        // The dialog closes and the address is synced only on a true result;
                        // otherwise the form stays open with its values for another attempt.
                        if (await model.TriggerDeploymentAsync(model.TriggerPipelineId!.Value, model.TriggerNote))
                        {
                            _showTrigger = false;
                            SyncAddress(model);
                        }
                    }));
            }));
            body.CloseComponent();
        }));
        dialog.CloseComponent();
    };

    /// <summary>
    /// Cancel runs the model call only; unlike the three retries, it does not sync the address.
    /// </summary>
    private RenderFragment CancelConfirmDialog(DeployCenterDeploymentsPageModel model) => ConfirmDialog(
        "DeployCenterAdmin.Deployments.Cancel", model, () => _confirmCancel = false, "Confirm cancelling the execution", warn: false,
        model.CancelSelectedAsync);

    /// <summary>
    /// warn: true marks the confirm button with the warning class, as for the other retry prompts.
    /// </summary>
    private RenderFragment RetryConfirmDialog(DeployCenterDeploymentsPageModel model) => ConfirmDialog(
        "DeployCenterAdmin.Deployments.Retry", model, () => _confirmRetry = false, "Confirm retrying the execution", warn: true,
        async () =>
        {
            await model.RetrySelectedAsync();
            SyncAddress(model);
        });

    /// <summary>Picks the 1-based step the new execution starts from; earlier steps are skipped.</summary>
    private RenderFragment RetryFromStepDialog(DeployCenterDeploymentsPageModel model) => ConfirmDialog(
        "DeployCenterAdmin.Deployments.RetryFromStep", model, () => _showRetryFromStep = false, "Confirm retrying from the chosen step", warn: true,
        async () =>
        {
            // Uses the order held in _retryStepOrder, which OpenRetryFromStepDialog preset and the
            // picker may have changed.
            await model.RetrySelectedFromStepAsync(_retryStepOrder);
            SyncAddress(model);
        },
        picker =>
        {
            // Offers the step orders of the loaded details; with no details the picker is empty.
            var steps = model.Details?.Steps ?? [];
            picker.OpenComponent<SxSelect<int>>(0);
            picker.AddComponentParameter(1, "Options", steps.Select(s => s.Order));
            picker.AddComponentParameter(2, "Value", _retryStepOrder);
            picker.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<int>(this, order => _retryStepOrder = order));
            // Labels read like "3. Deploy"; an order with no matching step shows just "3. ".
            picker.AddComponentParameter(4, "LabelSelector", new Func<int, string>(order => $"{order}. {steps.FirstOrDefault(s => s.Order == order)?.StepName}"));
            picker.AddComponentParameter(5, "AriaLabel", L["DeployCenterAdmin.Deployments.RetryFromStep.Step"]);
            picker.CloseComponent();
        });

    /// <summary>Lists the job keys that run again; the succeeded jobs' results are reused.</summary>
    private RenderFragment RetryFailedJobsConfirmDialog(DeployCenterDeploymentsPageModel model) => ConfirmDialog(
        "DeployCenterAdmin.Deployments.RetryFailedJobs", model, () => _confirmRetryFailedJobs = false, "Confirm retrying the failed jobs", warn: true,
        async () =>
        {
            await model.RetryFailedJobsAsync();
            SyncAddress(model);
        },
        keys =>
        {
            keys.OpenElement(0, "ul");
            keys.AddAttribute(1, "class", "sx-dcd-retry-joblist");
            // Lists the keys the model reports for retry, one list item each.
            foreach (var jobKey in model.RetryFailedJobKeys)
            {
                keys.OpenElement(2, "li");
                keys.AddAttribute(3, "class", "sx-dcd-retry-jobkey");
                keys.AddContent(4, jobKey);
                keys.CloseElement();
            }
            keys.CloseElement();
        });

    /// <summary>The comment typed in the approval panel goes with the decision.</summary>
    private RenderFragment ApproveConfirmDialog(DeployCenterDeploymentsPageModel model) => ConfirmDialog(
        "DeployCenterAdmin.Deployments.Approve", model, () => _confirmApprove = false, "Confirm approving the execution", warn: false,
        () => model.ApproveSelectedAsync(model.ApprovalComment), ApprovalCommentLine(model));

    /// <summary>
    /// Mirrors the approve prompt. The model receives ApprovalComment as typed, while the extra
    /// line shows it trimmed.
    /// </summary>
    private RenderFragment RejectConfirmDialog(DeployCenterDeploymentsPageModel model) => ConfirmDialog(
        "DeployCenterAdmin.Deployments.Reject", model, () => _confirmReject = false, "Confirm rejecting the execution", warn: false,
        () => model.RejectSelectedAsync(model.ApprovalComment), ApprovalCommentLine(model));

    /// <summary>Sets the step picker to the first step and opens the retry-from-step prompt.</summary>
    private void OpenRetryFromStepDialog(DeployCenterExecutionDetails details)
    {
        // Takes the order of the first listed step, not the smallest order; with no steps it falls
        // back to 1.
        _retryStepOrder = details.Steps.FirstOrDefault()?.Order ?? 1;
        _showRetryFromStep = true;
    }

    /// <summary>
    /// Returns null for a blank comment, so the prompt gets no extra line; otherwise the trimmed
    /// comment goes into the localized line.
    /// </summary>
    private RenderFragment? ApprovalCommentLine(DeployCenterDeploymentsPageModel model)
        => string.IsNullOrWhiteSpace(model.ApprovalComment)
            ? null
            : line => line.AddContent(0, L["DeployCenterAdmin.Deployments.Approval.CommentLine", model.ApprovalComment.Trim()]);

    /// <summary>
    /// A confirmation of the selected execution: the "<paramref name="keyPrefix"/>.Title",
    /// ".Body" (with the short id) and ".Confirm" texts, optional extra content, Back and Confirm.
    /// </summary>
    private RenderFragment ConfirmDialog(string keyPrefix, DeployCenterDeploymentsPageModel model, Action close, string agentLabel,
        bool warn, Func<Task> confirm, RenderFragment? extra = null) => dialog =>
    {
        dialog.OpenComponent<SxDialog>(0);
        dialog.AddComponentParameter(1, "Open", true);
        // Only a close report is acted on, and it runs the same close action as the Back button.
        dialog.AddComponentParameter(2, "OpenChanged", EventCallback.Factory.Create<bool>(this, open => { if (!open) close(); }));
        dialog.AddComponentParameter(3, "Title", L[keyPrefix + ".Title"]);
        dialog.AddComponentParameter(4, "ChildContent", (RenderFragment)(body =>
        {
            body.OpenComponent<SxStack>(0);
            body.AddComponentParameter(1, "Orientation", StackOrientation.Vertical);
            body.AddComponentParameter(2, "Gap", ControlSize.Medium);
            body.AddComponentParameter(3, "Style", "min-width: 22rem;");
            body.AddComponentParameter(4, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<SxTypography>(0);
                content.AddComponentParameter(1, "Variant", TypographyVariant.Body);
                content.AddComponentParameter(2, "ChildContent", (RenderFragment)(text => text.AddContent(0,
                    L[keyPrefix + ".Body", model.SelectedExecutionId is { } id ? DeployCenterDeploymentsPageModel.ShortId(id) : ""])));
                content.CloseComponent();
                // A null extra fragment adds nothing to the render tree.
                content.AddContent(3, extra);
                content.AddContent(4, DialogButtons(L["DeployCenterAdmin.Deployments.Confirm.Back"], "Close the confirmation", close,
                    L[keyPrefix + ".Confirm"], agentLabel, warn, disabled: false, async () =>
                    {
                        // close runs before the await, so the prompt's flag is already cleared
                        // while the model call runs and also if the call throws.
                        close();
                        await confirm();
                    }));
            }));
            body.CloseComponent();
        }));
        dialog.CloseComponent();
    };

    /// <summary>The close and confirm buttons at the foot of a dialog.</summary>
    private RenderFragment DialogButtons(string closeText, string closeAgentLabel, Action close, string confirmText, string confirmAgentLabel,
        bool warn, bool disabled, Func<Task> confirm) => buttons =>
    {
        buttons.OpenComponent<SxStack>(0);
        buttons.AddComponentParameter(1, "Orientation", StackOrientation.Horizontal);
        buttons.AddComponentParameter(2, "Gap", ControlSize.Medium);
        buttons.AddComponentParameter(3, "HorizontalAlignment", HorizontalAlignment.End);
        buttons.AddComponentParameter(4, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenComponent<SxButton>(0);
            row.AddComponentParameter(1, "Appearance", ButtonAppearance.Secondary);
            // The callback is created with this page as receiver, so the page re-renders after
            // close runs.
            row.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, close));
            row.AddComponentParameter(3, "AgentLabel", closeAgentLabel);
            row.AddComponentParameter(4, "ChildContent", (RenderFragment)(label => label.AddContent(0, closeText)));
            row.CloseComponent();

            row.OpenComponent<SxButton>(5);
            row.AddComponentParameter(6, "Importance", ButtonImportance.Primary);
            // A null class leaves the button with only its default styling.
            row.AddComponentParameter(7, "Class", warn ? "sx-dcd-warn-btn" : null);
            // Only the trigger form can disable the confirm button; ConfirmDialog always passes
            // false.
            row.AddComponentParameter(8, "Disabled", disabled);
            // The confirm task is awaited by the event callback, and the page re-renders after it
            // completes.
            row.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, confirm));
            row.AddComponentParameter(10, "AgentLabel", confirmAgentLabel);
            row.AddComponentParameter(11, "ChildContent", (RenderFragment)(label => label.AddContent(0, confirmText)));
            row.CloseComponent();
        }));
        buttons.CloseComponent();
    };

    /// <summary>A caption over a form field.</summary>
    private static RenderFragment FieldLabel(string text) => label =>
    {
        // Static and stateless: it captures only the caption text.
        label.OpenComponent<SxTypography>(0);
        label.AddComponentParameter(1, "Variant", TypographyVariant.Label);
        label.AddComponentParameter(2, "ChildContent", (RenderFragment)(t => t.AddContent(0, text)));
        label.CloseComponent();
    };
}
