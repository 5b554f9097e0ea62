/*
 * Builds the detail pane of the deployments page as hand-written render-tree code. RenderDetail
 * reads the selected execution and its details from the page model. If either is missing, it shows
 * a single line of text; otherwise it emits a back button, the pipeline name, version warnings and
 * the action buttons that the model's Can* flags allow. ApprovalPanel builds the manual-gate block
 * that RenderDetail inserts when the model allows approval. The cancel, retry, retry-failed-jobs,
 * approve and reject buttons only set private confirmation flags on the component, while back,
 * archive, unarchive and retry-from-step act in their own handlers.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using BrinoRex.Admin;
using BrinoRex.Blazor;
using BrinoRex.Blazor.Components;
using BrinoRex.DeployCenter.Admin.Services;

namespace BrinoRex.DeployCenter.Admin.Pages;

public partial class DeployCenterDeploymentsPage : LocalizedComponentBase
{
    /// <summary>
    /// Returns a deferred fragment rather than rendering directly, so the model's selection is read
    /// each time the fragment runs. The integers passed to every builder call are sequence numbers
    /// that Blazor uses to diff successive renders, so each call site keeps a fixed number and
    /// changing them changes how updates are matched.
    /// </summary>
    private RenderFragment RenderDetail(DeployCenterDeploymentsPageModel model)
    {
        return __builder =>
        {
            // Both values are read once into locals so that the whole fragment and every handler
            // it creates see the same execution and details objects for this render.
            var execution = model.SelectedExecution;
            var details = model.SelectedDetails;
            // The order of the two checks matters: with nothing selected the user gets the select
            // prompt, and the not-found text appears only when an execution is selected but its
            // details are null. Both cases return before any buttons are built.
            if (execution is null)
            {
                __builder.AddContent(460, L["DeployCenterAdmin.Deployments.Detail.SelectPrompt"]);
                return;
            }

            if (details is null)
            {
                __builder.AddContent(470, L["DeployCenterAdmin.Deployments.Detail.NotFound"]);
                return;
            }

            // Back button, which is always present once details exist.
            __builder.OpenComponent<SxButton>(474);
            __builder.AddComponentParameter(475, "Appearance", ButtonAppearance.Subtle);
            __builder.AddComponentParameter(476, "IconStart", "arrow-left");
            __builder.AddComponentParameter(477, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                // Navigates to the page's BasePath and does not clear the model's selection
                // itself.
                Navigation.NavigateTo(BasePath);
            }));
            // AgentLabel receives a fixed English sentence while AriaLabel receives the localized
            // text, so only the visible and accessible label follows the current culture.
            __builder.AddComponentParameter(478, "AgentLabel", "Back to the deployments list");
            __builder.AddComponentParameter(479, "AriaLabel", L["DeployCenterAdmin.Deployments.Detail.Back"]);
            __builder.AddAttribute(480, "ChildContent", (RenderFragment)delegate(RenderTreeBuilder __builder3)
            {
                __builder3.AddContent(481, L["DeployCenterAdmin.Deployments.Detail.Back"]);
            });
            __builder.CloseComponent();
            // Literal whitespace carried over from the markup; it only affects spacing in the
            // rendered HTML.
            __builder.AddMarkupContent(482, "\n\n        ");
            // The execution stores only a pipeline id, and the model turns it into a display name.
            __builder.AddContent(497, model.PipelineName(execution.PipelineId));
            // The two version warnings are checked independently, so a run can show neither, one
            // or both of them, each as its own warning alert.
            if (model.SelectedVersionNotFound)
            {
                __builder.OpenComponent<SxAlert>(501);
                __builder.AddComponentParameter(502, "Severity", AlertSeverity.Warning);
                __builder.AddComponentParameter(503, "Title", L["DeployCenterAdmin.Deployments.Detail.VersionNotFound.Title"]);
                __builder.AddComponentParameter(504, "Class", "sx-dcd-alert");
                __builder.AddComponentParameter(505, "Message", L["DeployCenterAdmin.Deployments.Detail.VersionNotFound"]);
                __builder.CloseComponent();
            }
            if (model.SelectedPreservedVersionNotFound)
            {
                __builder.OpenComponent<SxAlert>(506);
                __builder.AddComponentParameter(507, "Severity", AlertSeverity.Warning);
                __builder.AddComponentParameter(508, "Title", L["DeployCenterAdmin.Deployments.Detail.PreservedVersionNotFound.Title"]);
                __builder.AddComponentParameter(509, "Class", "sx-dcd-alert");
                __builder.AddComponentParameter(510, "Message", L["DeployCenterAdmin.Deployments.Detail.PreservedVersionNotFound"]);
                __builder.CloseComponent();
            }
            // ApprovalPanel returns a fragment, and AddContent renders it inline here. Sequence
            // 511 is reused inside that fragment without clashing, because each fragment numbers
            // its own frames.
            if (model.CanApprove)
            {
                __builder.AddContent(511, ApprovalPanel(model, details));
            }
            if (model.CanCancel)
            {
                // Cancel only raises _confirmCancel. No cancel request is sent from this handler;
                // the flag is left for the rest of the component to act on.
                __builder.OpenComponent<SxButton>(641);
                __builder.AddComponentParameter(642, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                {
                    _confirmCancel = true;
                }));
                __builder.AddComponentParameter(643, "AriaLabel", L["DeployCenterAdmin.Deployments.Detail.Cancel"]);
                __builder.AddAttribute(645, "ChildContent", (RenderFragment)delegate(RenderTreeBuilder __builder3)
                {
                    __builder3.AddContent(646, L["DeployCenterAdmin.Deployments.Detail.Cancel"]);
                });
                __builder.CloseComponent();
            }
            // CanRetry shows two buttons together: a plain retry that only raises _confirmRetry,
            // and retry-from-step.
            if (model.CanRetry)
            {
                __builder.OpenComponent<SxButton>(650);
                __builder.AddComponentParameter(651, "IconStart", "arrows-rotate");
                __builder.AddComponentParameter(652, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                {
                    _confirmRetry = true;
                }));
                __builder.AddComponentParameter(653, "AgentLabel", "Retry this execution");
                __builder.AddComponentParameter(654, "AriaLabel", L["DeployCenterAdmin.Deployments.Detail.Retry"]);
                __builder.AddAttribute(655, "ChildContent", (RenderFragment)delegate(RenderTreeBuilder __builder3)
                {
                    __builder3.AddContent(656, L["DeployCenterAdmin.Deployments.Detail.Retry"]);
                });
                __builder.CloseComponent();
                __builder.OpenComponent<SxButton>(660);
                __builder.AddComponentParameter(661, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                {
                    // Passes the details captured when this fragment ran, so the dialog opens for
                    // the execution shown at that moment even if the selection changes later.
                    OpenRetryFromStepDialog(details);
                }));
                __builder.AddComponentParameter(662, "AriaLabel", L["DeployCenterAdmin.Deployments.Detail.RetryFromStep"]);
                __builder.AddAttribute(664, "ChildContent", (RenderFragment)delegate(RenderTreeBuilder __builder3)
                {
                    __builder3.AddContent(665, L["DeployCenterAdmin.Deployments.Detail.RetryFromStep"]);
                });
                __builder.CloseComponent();
            }
            // Shown on its own CanRetryFailedJobs condition, so it can appear with or without the
            // two retry buttons above.
            if (model.CanRetryFailedJobs)
            {
                __builder.OpenComponent<SxButton>(668);
                __builder.AddComponentParameter(669, "IconStart", "arrows-rotate");
                __builder.AddComponentParameter(670, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                {
                    _confirmRetryFailedJobs = true;
                }));
                __builder.AddComponentParameter(671, "AgentLabel", "Retry failed jobs of this execution");
                __builder.AddComponentParameter(672, "AriaLabel", L["DeployCenterAdmin.Deployments.Detail.RetryFailedJobs"]);
                __builder.AddAttribute(673, "ChildContent", (RenderFragment)delegate(RenderTreeBuilder __builder3)
                {
                    __builder3.AddContent(674, L["DeployCenterAdmin.Deployments.Detail.RetryFailedJobs"]);
                });
                __builder.CloseComponent();
            }
            // The two branches are complementary, so exactly one of Archive or Unarchive is
            // rendered for a given execution.
            if (execution.IsArchived)
            {
                __builder.OpenComponent<SxButton>(677);
                // The handler awaits the model's unarchive call, and the button does no other
                // work.
                __builder.AddComponentParameter(678, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await model.UnarchiveSelectedAsync()));
                __builder.AddComponentParameter(679, "AgentLabel", "Restore this execution to your list");
                __builder.AddComponentParameter(680, "AriaLabel", L["DeployCenterAdmin.Deployments.Detail.Unarchive"]);
                __builder.AddAttribute(681, "ChildContent", (RenderFragment)delegate(RenderTreeBuilder __builder3)
                {
                    __builder3.AddContent(682, L["DeployCenterAdmin.Deployments.Detail.Unarchive"]);
                });
                __builder.CloseComponent();
            }
            else if (!execution.IsArchived)
            {
                __builder.OpenComponent<SxButton>(685);
                // Archiving goes through the model as well. The agent label describes it as hiding
                // the run from the default list rather than deleting it.
                __builder.AddComponentParameter(686, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await model.ArchiveSelectedAsync()));
                __builder.AddComponentParameter(687, "AgentLabel", "Hide this execution from your default list");
                __builder.AddComponentParameter(688, "AriaLabel", L["DeployCenterAdmin.Deployments.Detail.Archive"]);
                __builder.AddAttribute(689, "ChildContent", (RenderFragment)delegate(RenderTreeBuilder __builder3)
                {
                    __builder3.AddContent(690, L["DeployCenterAdmin.Deployments.Detail.Archive"]);
                });
                __builder.CloseComponent();
            }
            // A null Jobs collection and an empty one are treated alike. For example, Jobs == null
            // gives null ?? 0 = 0, so the empty-graph text is rendered, and a list of three jobs
            // gives 3, so nothing is added here.
            if ((details.Jobs?.Count ?? 0) == 0)
            {
                __builder.AddContent(713, L["DeployCenterAdmin.Deployments.Detail.Job.GraphEmpty"]);
            }
        };
    }

    /// <summary>
    /// The approval panel of a run parked at a manual gate: the gate job (multi-job runs), the
    /// deciding reviewer, the comment both decisions send, and Approve / Reject, which only raise
    /// their confirmation flags. The detail view and <see cref="RenderDetail"/> both show it.
    /// </summary>
    private RenderFragment ApprovalPanel(DeployCenterDeploymentsPageModel model, DeployCenterExecutionDetails details)
    {
        // The panel is an info alert that holds one vertical stack. In that stack come the title
        // row, the description, an optional gate-job line, the reviewer, the comment box and the
        // decision buttons.
        return __builder =>
        {
            __builder.OpenComponent<SxAlert>(511);
            __builder.AddComponentParameter(512, "Severity", AlertSeverity.Info);
            __builder.AddComponentParameter(513, "Class", "sx-dcd-approval");
            __builder.AddAttribute(514, "ChildContent", (RenderFragment)delegate(RenderTreeBuilder __builder3)
            {
                __builder3.OpenComponent<SxStack>(561);
                __builder3.AddComponentParameter(562, "Orientation", StackOrientation.Vertical);
                __builder3.AddComponentParameter(563, "Gap", ControlSize.Medium);
                __builder3.AddComponentParameter(564, "HorizontalAlignment", HorizontalAlignment.Stretch);
                // Padding is set inline with a theme spacing variable rather than through a class.
                __builder3.AddComponentParameter(565, "Style", "padding: var(--sx-spacing-m);");
                __builder3.AddAttribute(566, "ChildContent", (RenderFragment)delegate(RenderTreeBuilder __builder4)
                {
                    __builder4.OpenComponent<SxStack>(567);
                    __builder4.AddComponentParameter(568, "Orientation", StackOrientation.Horizontal);
                    __builder4.AddComponentParameter(569, "Gap", ControlSize.Medium);
                    __builder4.AddComponentParameter(570, "VerticalAlignment", VerticalAlignment.Center);
                    __builder4.AddAttribute(571, "ChildContent", (RenderFragment)delegate(RenderTreeBuilder __builder5)
                    {
                        __builder5.OpenComponent<SxIcon>(572);
                        __builder5.AddComponentParameter(573, "Name", "user-check");
                        __builder5.CloseComponent();
                        __builder5.AddMarkupContent(574, "\n                            ");
                        __builder5.OpenComponent<SxTypography>(575);
                        __builder5.AddComponentParameter(576, "Variant", TypographyVariant.Subtitle);
                        __builder5.AddComponentParameter(577, "Style", "font-weight: var(--sx-fontWeightSemibold);");
                        __builder5.AddAttribute(578, "ChildContent", (RenderFragment)delegate(RenderTreeBuilder __builder6)
                        {
                            __builder6.AddContent(579, L["DeployCenterAdmin.Deployments.Detail.Approval.Title"]);
                        });
                        __builder5.CloseComponent();
                    });
                    __builder4.CloseComponent();
                    __builder4.AddMarkupContent(580, "\n                        ");
                    __builder4.OpenComponent<SxTypography>(581);
                    __builder4.AddComponentParameter(582, "Variant", TypographyVariant.Caption);
                    __builder4.AddComponentParameter(583, "Style", "color: var(--sx-colorNeutralForeground3);");
                    __builder4.AddAttribute(584, "ChildContent", (RenderFragment)delegate(RenderTreeBuilder __builder5)
                    {
                        __builder5.AddContent(585, L["DeployCenterAdmin.Deployments.Detail.Approval.Description"]);
                    });
                    __builder4.CloseComponent();
                    // The gate-job line appears only when the model reports a multi-job run and
                    // WaitingApprovalJob finds a job in the details. If the lookup returns null,
                    // the line is omitted and the rest of the panel renders unchanged.
                    if (model.IsMultiJobExecution)
                    {
                        var gateJob = WaitingApprovalJob(details);
                        if (gateJob is not null)
                        {
                            __builder4.OpenComponent<SxTypography>(586);
                            __builder4.AddComponentParameter(587, "Variant", TypographyVariant.Caption);
                            __builder4.AddComponentParameter(588, "Class", "sx-dcd-approval-job");
                            __builder4.AddComponentParameter(589, "Style", "color: var(--sx-colorNeutralForeground3);");
                            __builder4.AddAttribute(590, "ChildContent", (RenderFragment)delegate(RenderTreeBuilder __builder5)
                            {
                                // The localized label and the job name are separated by a literal
                                // space. The name sits in its own span so it can be styled apart
                                // from the label.
                                __builder5.AddContent(591, L["DeployCenterAdmin.Deployments.Detail.Approval.Job"]);
                                __builder5.AddContent(592, " ");
                                __builder5.OpenElement(593, "span");
                                __builder5.AddAttribute(594, "class", "sx-dcd-approval-jobname");
                                __builder5.AddContent(595, JobName(gateJob));
                                __builder5.CloseElement();
                            });
                            __builder4.CloseComponent();
                        }
                    }
                    // Reviewer field laid out as a label div and a value div. The value shown is
                    // the model's TriggeredBy.
                    __builder4.OpenElement(596, "div");
                    __builder4.OpenElement(597, "div");
                    __builder4.AddAttribute(598, "class", "sx-dcd-field-label");
                    __builder4.AddContent(599, L["DeployCenterAdmin.Deployments.Detail.Approval.Actor"]);
                    __builder4.CloseElement();
                    __builder4.AddMarkupContent(600, "\n                            ");
                    __builder4.OpenElement(601, "div");
                    __builder4.AddContent(602, model.TriggeredBy);
                    __builder4.CloseElement();
                    __builder4.CloseElement();
                    __builder4.AddMarkupContent(603, "\n                        ");
                    __builder4.OpenComponent<SxTextArea>(604);
                    // The text area is bound to ApprovalComment on the model rather than on the
                    // component, so the typed comment is kept in the model and not in local
                    // component state.
                    __builder4.AddComponentParameter(605, "Value", model.ApprovalComment);
                    __builder4.AddComponentParameter(606, "ValueChanged", EventCallback.Factory.Create<string>(this, delegate(string v)
                    {
                        // A null value from the text area is stored as an empty string, so
                        // ApprovalComment never becomes null through this binding.
                        model.ApprovalComment = v ?? "";
                    }));
                    __builder4.AddComponentParameter(607, "Immediate", true);
                    __builder4.AddComponentParameter(608, "Rows", 2);
                    // The same localized string serves as both placeholder and accessible label,
                    // because the box has no visible label of its own.
                    __builder4.AddComponentParameter(609, "Placeholder", L["DeployCenterAdmin.Deployments.Detail.Approval.Comment"]);
                    __builder4.AddComponentParameter(610, "AriaLabel", L["DeployCenterAdmin.Deployments.Detail.Approval.Comment"]);
                    __builder4.CloseComponent();
                    __builder4.AddMarkupContent(611, "\n                        ");
                    __builder4.OpenComponent<SxStack>(612);
                    __builder4.AddComponentParameter(613, "Orientation", StackOrientation.Horizontal);
                    __builder4.AddComponentParameter(614, "Gap", ControlSize.Medium);
                    // Approve and Reject are aligned to the end of the row. Both are primary
                    // buttons and are told apart only by icon and text.
                    __builder4.AddComponentParameter(615, "HorizontalAlignment", HorizontalAlignment.End);
                    __builder4.AddAttribute(616, "ChildContent", (RenderFragment)delegate(RenderTreeBuilder __builder5)
                    {
                        __builder5.OpenComponent<SxButton>(617);
                        __builder5.AddComponentParameter(618, "Importance", ButtonImportance.Primary);
                        __builder5.AddComponentParameter(619, "IconStart", "check");
                        // Both decision buttons receive model.ApprovalBusy as Disabled, so they
                        // are passed the disabled state together.
                        __builder5.AddComponentParameter(620, "Disabled", model.ApprovalBusy);
                        __builder5.AddComponentParameter(621, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                        {
                            // Approve only sets _confirmApprove; no approval is sent from this
                            // handler.
                            _confirmApprove = true;
                        }));
                        __builder5.AddComponentParameter(622, "AgentLabel", "Approve this deployment execution");
                        __builder5.AddComponentParameter(623, "AriaLabel", L["DeployCenterAdmin.Deployments.Detail.Approval.Approve"]);
                        __builder5.AddAttribute(624, "ChildContent", (RenderFragment)delegate(RenderTreeBuilder __builder6)
                        {
                            __builder6.AddContent(625, L["DeployCenterAdmin.Deployments.Detail.Approval.Approve"]);
                        });
                        __builder5.CloseComponent();
                        __builder5.AddMarkupContent(626, "\n                            ");
                        __builder5.OpenComponent<SxButton>(627);
                        __builder5.AddComponentParameter(628, "Importance", ButtonImportance.Primary);
                        __builder5.AddComponentParameter(629, "IconStart", "xmark");
                        __builder5.AddComponentParameter(630, "Disabled", model.ApprovalBusy);
                        __builder5.AddComponentParameter(631, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                        {
                            // Reject mirrors Approve by only setting _confirmReject; no rejection
                            // is sent from this handler.
                            _confirmReject = true;
                        }));
                        __builder5.AddComponentParameter(632, "AgentLabel", "Reject this deployment execution");
                        __builder5.AddComponentParameter(633, "AriaLabel", L["DeployCenterAdmin.Deployments.Detail.Approval.Reject"]);
                        __builder5.AddAttribute(634, "ChildContent", (RenderFragment)delegate(RenderTreeBuilder __builder6)
                        {
                            __builder6.AddContent(635, L["DeployCenterAdmin.Deployments.Detail.Approval.Reject"]);
                        });
                        __builder5.CloseComponent();
                    });
                    __builder4.CloseComponent();
                });
                __builder3.CloseComponent();
            });
            __builder.CloseComponent();
        };
    }
}
