/*
 * Builds the page's button handlers and the content of five confirmation dialogs: disabling a
 * runner, revoking runner access, deleting a runner, revoking a registration token, and starting
 * runner provisioning. Each dialog uses the same layout: a row holding a bold title, then a
 * right-aligned column with an outlined Cancel button and a confirm button. The dialogs read the
 * page fields _pendingDisable, _pendingAccessRevoke, _pendingDelete, _pendingRevoke and
 * _pendingProvisioning, and in this code those fields are only read and cleared. The four
 * object-based confirm handlers copy the field to a local, clear the field, and then await the
 * matching model method with the copied Id. The model comes in as a parameter rather than from a
 * field, so each fragment acts on whichever model its caller passes.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using BrinoRex.Admin.Abstractions;
using BrinoRex.Blazor.Components;
using BrinoRex.DeployCenter.Admin.Services;

namespace BrinoRex.DeployCenter.Admin.Pages;

/// <summary>Registered runners page.</summary>
public partial class DeployCenterRunnersPage : LocalizedComponentBase
{
    /// <summary>
    /// Returns a fresh delegate bound to the given model, so the caller decides which page model a
    /// button acts on. Nothing else runs before or after the model call.
    /// </summary>
    private Func<Task> CreateTokenHandler(DeployCenterRunnersPageModel model) => async () =>
    {
        // Any exception from CreateTokenAsync is not caught here. It reaches whatever invokes the
        // returned delegate.
        await model.CreateTokenAsync();
    };

    /// <summary>
    /// Wraps CopyTokenAsync for the given model. It passes the model through and adds no state
    /// changes of its own.
    /// </summary>
    private Func<Task> CopyTokenHandler(DeployCenterRunnersPageModel model) => async () =>
    {
        // CopyTokenAsync is called on the page itself with the model as an argument, unlike
        // CreateTokenAsync, which is a method of the model. So copying stays page logic that reads
        // from the model.
        await CopyTokenAsync(model);
    };

    /// <summary>
    /// Wraps DownloadTokenFileAsync for the given model. It passes the model through and adds no
    /// state changes of its own.
    /// </summary>
    private Func<Task> DownloadTokenFileHandler(DeployCenterRunnersPageModel model) => async () =>
    {
        // Like copying, the download is a page method that gets the model explicitly. One page
        // instance can therefore serve whichever model the button was built for.
        await DownloadTokenFileAsync(model);
    };

    /// <summary>
    /// Content of the confirmation dialog for disabling the runner held in _pendingDisable. Cancel
    /// clears that field. Confirm clears it and then disables the runner it held.
    /// </summary>
    private RenderFragment DisableRunnerConfirmation(DeployCenterRunnersPageModel model) => (__builder) =>
    {
        // The numbers passed to the builder are render-tree sequence numbers that Blazor uses to
        // match frames between renders. Each must stay constant and unique within this method, so
        // new frames need new numbers rather than reused ones.
        __builder.OpenComponent<global::BrinoRex.Blazor.Components.SxStack>(1107);
        // The outer stack runs horizontally, so its two children, the title and the button column,
        // sit side by side.
        __builder.AddComponentParameter(1108, "Orientation", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::BrinoRex.Blazor.Components.StackOrientation>(global::BrinoRex.Blazor.Components.StackOrientation.Horizontal));
        __builder.AddComponentParameter(1109, "Gap", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::BrinoRex.Blazor.Components.ControlSize>(global::BrinoRex.Blazor.Components.ControlSize.M));
        // Style is a raw CSS string. Changing a dialog's width means editing this literal in each
        // dialog that repeats it.
        __builder.AddComponentParameter(1110, "Style", "min-width: 24rem;");
        // Each nested ChildContent lambda gets its own builder parameter. Content must be added to
        // the builder of its own level so that frames land inside the right component.
        __builder.AddAttribute(1111, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            // The title typography is the first child of the outer stack, and the button column
            // follows it.
            __builder2.OpenComponent<global::BrinoRex.Blazor.Components.SxTypography>(1112);
            __builder2.AddComponentParameter(1113, "Variant", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::BrinoRex.Blazor.Components.TypographyVariant>(global::BrinoRex.Blazor.Components.TypographyVariant.BodyStrong));
            __builder2.AddAttribute(1114, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                // The title is read from BlazorLocalization_DeployCenter each time this fragment
                // renders. It is not captured once when the fragment is created.
                __builder3.AddContent(1115, BlazorLocalization_DeployCenter.CancelDisableRunnerTitle);
            }
            ));
            __builder2.CloseComponent();
            // A whitespace-only text node between the title and the button column. It holds no
            // text the user reads.
            __builder2.AddMarkupContent(1116, "\n                                    ");
            __builder2.OpenComponent<global::BrinoRex.Blazor.Components.SxStack>(1117);
            __builder2.AddComponentParameter(1118, "Orientation", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::BrinoRex.Blazor.Components.StackOrientation>(global::BrinoRex.Blazor.Components.StackOrientation.Vertical));
            __builder2.AddComponentParameter(1119, "Gap", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::BrinoRex.Blazor.Components.ControlSize>(global::BrinoRex.Blazor.Components.ControlSize.M));
            // End alignment places the Cancel and confirm buttons at the end edge of the vertical
            // column, one above the other.
            __builder2.AddComponentParameter(1120, "HorizontalAlignment", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::BrinoRex.Blazor.Components.HorizontalAlignment>(global::BrinoRex.Blazor.Components.HorizontalAlignment.End));
            __builder2.AddAttribute(1121, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                __builder3.OpenComponent<global::BrinoRex.Blazor.Components.SxButton>(1122);
                // Outline importance gives Cancel the lower visual weight of the two buttons in
                // this dialog.
                __builder3.AddComponentParameter(1123, "Importance", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::BrinoRex.Blazor.Components.ButtonImportance>(global::BrinoRex.Blazor.Components.ButtonImportance.Outline));
                // Creating the callback with this as receiver makes Blazor re-render this
                // component after the handler runs. Setting the field to null is then enough to
                // close the dialog.
                __builder3.AddComponentParameter(1124, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => _pendingDisable = null)));
                // AgentLabel values are fixed English strings, unlike the localized visible text.
                __builder3.AddComponentParameter(1125, "AgentLabel", "Cancel disabling the runner");
                __builder3.AddAttribute(1126, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    // Cancel uses the shared Cancel key, which all five dialogs use for their
                    // cancel button.
                    __builder4.AddContent(1127, BlazorLocalization_DeployCenter.Cancel);
                }
                ));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(1128, "\n                                        ");
                // This confirm button sets no Importance parameter, so the button's default
                // appearance applies. The provisioning confirm sets Primary explicitly.
                __builder3.OpenComponent<global::BrinoRex.Blazor.Components.SxButton>(1129);
                // The icon is named by a string, so a misspelled name is not caught at build time.
                __builder3.AddComponentParameter(1130, "IconStart", "power-off");
                __builder3.AddComponentParameter(1131, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, async () =>
                {
                    // The pending runner is copied to a local and the field is cleared before the
                    // await. The dialog therefore closes at once, and a second click that arrives
                    // during the call finds null and does nothing.
                    var runner = _pendingDisable;
                    _pendingDisable = null;
                    // Null here means the dialog was already cancelled or confirmed, so no call is
                    // made.
                    if (runner is not null)
                    {
                        // The Id comes from the local copy, which stays valid even though the
                        // field is now null. Any exception from DisableRunnerAsync is not caught
                        // in this handler.
                        await model.DisableRunnerAsync(runner.Id);
                    }
                }
                )));
                // Unlike the visible text, this label is not localized, so it reads the same in
                // every culture.
                __builder3.AddComponentParameter(1132, "AgentLabel", "Confirm disabling the runner");
                __builder3.AddAttribute(1133, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    // The confirm text comes from its own localization key, ConfirmDisable,
                    // separate from the title key used above.
                    __builder4.AddContent(1134, BlazorLocalization_DeployCenter.ConfirmDisable);
                }
                ));
                // Closes the confirm button. It pairs with the OpenComponent of the second
                // SxButton at this builder level.
                __builder3.CloseComponent();
            }
            ));
            // Closes the vertical button column that was opened on the second-level builder.
            __builder2.CloseComponent();
        }
        ));
        // Closes the outer horizontal stack. Each OpenComponent must be matched by a
        // CloseComponent on the same builder, or the render tree is malformed.
        __builder.CloseComponent();
    };

    /// <summary>
    /// Content of the confirmation dialog for revoking the access of the runner held in
    /// _pendingAccessRevoke. It follows the same take-and-clear pattern as the disable dialog.
    /// </summary>
    private RenderFragment RevokeAccessConfirmation(DeployCenterRunnersPageModel model) => (__builder) =>
    {
        // This dialog's sequence numbers run from 1140 to 1169. That range does not overlap the
        // disable dialog's 1107 to 1134, and the numbers between them go unused.
        __builder.OpenComponent<global::BrinoRex.Blazor.Components.SxStack>(1140);
        __builder.AddComponentParameter(1141, "Orientation", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::BrinoRex.Blazor.Components.StackOrientation>(global::BrinoRex.Blazor.Components.StackOrientation.Horizontal));
        __builder.AddComponentParameter(1142, "Gap", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::BrinoRex.Blazor.Components.ControlSize>(global::BrinoRex.Blazor.Components.ControlSize.M));
        __builder.AddComponentParameter(1143, "Style", "min-width: 24rem;");
        // The lambda parameter names skip a level here (__builder3 directly under __builder). Only
        // which builder is used matters, not its name.
        __builder.AddAttribute(1144, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
            __builder3.OpenComponent<global::BrinoRex.Blazor.Components.SxTypography>(1145);
            __builder3.AddComponentParameter(1146, "Variant", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::BrinoRex.Blazor.Components.TypographyVariant>(global::BrinoRex.Blazor.Components.TypographyVariant.BodyStrong));
            __builder3.AddAttribute(1147, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                // The title key CancelRevokeAccessTitle is specific to this dialog.
                __builder4.AddContent(1148, BlazorLocalization_DeployCenter.CancelRevokeAccessTitle);
            }
            ));
            __builder3.CloseComponent();
            // A whitespace text node that only separates the title from the button column.
            __builder3.AddMarkupContent(1149, "\n                                    ");
            __builder3.OpenComponent<global::BrinoRex.Blazor.Components.SxStack>(1150);
            __builder3.AddComponentParameter(1151, "Orientation", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::BrinoRex.Blazor.Components.StackOrientation>(global::BrinoRex.Blazor.Components.StackOrientation.Vertical));
            __builder3.AddComponentParameter(1152, "Gap", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::BrinoRex.Blazor.Components.ControlSize>(global::BrinoRex.Blazor.Components.ControlSize.M));
            __builder3.AddComponentParameter(1153, "HorizontalAlignment", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::BrinoRex.Blazor.Components.HorizontalAlignment>(global::BrinoRex.Blazor.Components.HorizontalAlignment.End));
            __builder3.AddAttribute(1154, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                // Cancel is the first button in the column, so it appears above the confirm
                // button.
                __builder4.OpenComponent<global::BrinoRex.Blazor.Components.SxButton>(1155);
                __builder4.AddComponentParameter(1156, "Importance", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::BrinoRex.Blazor.Components.ButtonImportance>(global::BrinoRex.Blazor.Components.ButtonImportance.Outline));
                // Cancel only forgets the pending runner. No model call is made.
                __builder4.AddComponentParameter(1157, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => _pendingAccessRevoke = null)));
                __builder4.AddComponentParameter(1158, "AgentLabel", "Cancel revoking runner access");
                __builder4.AddAttribute(1159, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                    // Same shared Cancel text as in the other dialogs.
                    __builder5.AddContent(1160, BlazorLocalization_DeployCenter.Cancel);
                }
                ));
                __builder4.CloseComponent();
                __builder4.AddMarkupContent(1161, "\n                                        ");
                __builder4.OpenComponent<global::BrinoRex.Blazor.Components.SxButton>(1162);
                // The "ban" icon is also used by the token revoke confirm, while disable uses
                // "power-off" and delete uses "trash".
                __builder4.AddComponentParameter(1163, "IconStart", "ban");
                // The danger background marks this as a destructive action, unlike the plain
                // disable button.
                __builder4.AddComponentParameter(1164, "BackgroundColor", "var(--sx-colorStatusDanger)");
                // The foreground color is set alongside the danger background so that the label
                // stays readable on it. The delete and token-revoke confirms repeat the same pair.
                __builder4.AddComponentParameter(1165, "Color", "var(--sx-colorNeutralForegroundOnBrand)");
                __builder4.AddComponentParameter(1166, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, async () =>
                {
                    // The field is read into a local and cleared before awaiting. This closes the
                    // dialog immediately and makes a repeated click a no-op.
                    var runner = _pendingAccessRevoke;
                    _pendingAccessRevoke = null;
                    // If the field was already cleared, no revoke is sent.
                    if (runner is not null)
                    {
                        // Only the runner's Id reaches the model. The rest of the pending runner
                        // object is not used by this handler.
                        await model.RevokeRunnerAccessAsync(runner.Id);
                    }
                }
                )));
                // Fixed English label for the confirm button, matching the wording of the cancel
                // label above.
                __builder4.AddComponentParameter(1167, "AgentLabel", "Confirm revoking runner access");
                __builder4.AddAttribute(1168, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                    // Visible confirm text from the ConfirmRevokeAccess key.
                    __builder5.AddContent(1169, BlazorLocalization_DeployCenter.ConfirmRevokeAccess);
                }
                ));
                // Closes the confirm button on the fourth-level builder.
                __builder4.CloseComponent();
            }
            ));
            // Closes the inner vertical stack on the third-level builder.
            __builder3.CloseComponent();
        }
        ));
        // Closes the outer stack and ends this fragment's frames.
        __builder.CloseComponent();
    };

    /// <summary>
    /// Content of the confirmation dialog for deleting the runner held in _pendingDelete.
    /// Confirming clears the field before the delete call.
    /// </summary>
    private RenderFragment DeleteRunnerConfirmation(DeployCenterRunnersPageModel model) => (__builder) =>
    {
        // Sequence numbers for the delete dialog run from 1175 to 1204. Adding frames here needs
        // numbers outside the ranges used by the other dialogs in this method group.
        __builder.OpenComponent<global::BrinoRex.Blazor.Components.SxStack>(1175);
        __builder.AddComponentParameter(1176, "Orientation", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::BrinoRex.Blazor.Components.StackOrientation>(global::BrinoRex.Blazor.Components.StackOrientation.Horizontal));
        __builder.AddComponentParameter(1177, "Gap", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::BrinoRex.Blazor.Components.ControlSize>(global::BrinoRex.Blazor.Components.ControlSize.M));
        __builder.AddComponentParameter(1178, "Style", "min-width: 24rem;");
        // The child content of the outer stack holds both the title and the button column.
        __builder.AddAttribute(1179, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
            __builder3.OpenComponent<global::BrinoRex.Blazor.Components.SxTypography>(1180);
            __builder3.AddComponentParameter(1181, "Variant", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::BrinoRex.Blazor.Components.TypographyVariant>(global::BrinoRex.Blazor.Components.TypographyVariant.BodyStrong));
            __builder3.AddAttribute(1182, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                // The title for deletion comes from CancelDeleteRunnerTitle.
                __builder4.AddContent(1183, BlazorLocalization_DeployCenter.CancelDeleteRunnerTitle);
            }
            ));
            __builder3.CloseComponent();
            // A separator text node of whitespace between the title and the buttons.
            __builder3.AddMarkupContent(1184, "\n                                    ");
            __builder3.OpenComponent<global::BrinoRex.Blazor.Components.SxStack>(1185);
            __builder3.AddComponentParameter(1186, "Orientation", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::BrinoRex.Blazor.Components.StackOrientation>(global::BrinoRex.Blazor.Components.StackOrientation.Vertical));
            __builder3.AddComponentParameter(1187, "Gap", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::BrinoRex.Blazor.Components.ControlSize>(global::BrinoRex.Blazor.Components.ControlSize.M));
            __builder3.AddComponentParameter(1188, "HorizontalAlignment", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::BrinoRex.Blazor.Components.HorizontalAlignment>(global::BrinoRex.Blazor.Components.HorizontalAlignment.End));
            __builder3.AddAttribute(1189, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                // The outlined Cancel button. Its handler makes no model call.
                __builder4.OpenComponent<global::BrinoRex.Blazor.Components.SxButton>(1190);
                __builder4.AddComponentParameter(1191, "Importance", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::BrinoRex.Blazor.Components.ButtonImportance>(global::BrinoRex.Blazor.Components.ButtonImportance.Outline));
                // Cancel only clears the pending runner, and the dialog closes on the re-render.
                __builder4.AddComponentParameter(1192, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => _pendingDelete = null)));
                __builder4.AddComponentParameter(1193, "AgentLabel", "Cancel deleting the runner");
                __builder4.AddAttribute(1194, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                    // Shared Cancel text.
                    __builder5.AddContent(1195, BlazorLocalization_DeployCenter.Cancel);
                }
                ));
                __builder4.CloseComponent();
                __builder4.AddMarkupContent(1196, "\n                                        ");
                __builder4.OpenComponent<global::BrinoRex.Blazor.Components.SxButton>(1197);
                // The "trash" icon marks the delete confirm. The other dialogs each use a
                // different icon.
                __builder4.AddComponentParameter(1198, "IconStart", "trash");
                // The danger background and on-brand foreground are the same two values as in the
                // access-revoke and token-revoke confirms.
                __builder4.AddComponentParameter(1199, "BackgroundColor", "var(--sx-colorStatusDanger)");
                __builder4.AddComponentParameter(1200, "Color", "var(--sx-colorNeutralForegroundOnBrand)");
                __builder4.AddComponentParameter(1201, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, async () =>
                {
                    // The runner is taken into a local and the field is reset first. The dialog
                    // then disappears before the awaited delete finishes, and a second click sees
                    // null.
                    var runner = _pendingDelete;
                    _pendingDelete = null;
                    // Guards against a click after the pending runner was already cleared.
                    if (runner is not null)
                    {
                        // The delete is requested by Id only. Any exception from DeleteRunnerAsync
                        // is not handled here.
                        await model.DeleteRunnerAsync(runner.Id);
                    }
                }
                )));
                // The fixed English label names the action for tools that read AgentLabel.
                __builder4.AddComponentParameter(1202, "AgentLabel", "Confirm deleting the runner");
                __builder4.AddAttribute(1203, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                    // Visible confirm text from ConfirmDeleteRunner.
                    __builder5.AddContent(1204, BlazorLocalization_DeployCenter.ConfirmDeleteRunner);
                }
                ));
                // Closes the confirm SxButton.
                __builder4.CloseComponent();
            }
            ));
            __builder3.CloseComponent();
        }
        ));
        // Ends the delete dialog's outer stack.
        __builder.CloseComponent();
    };

    /// <summary>
    /// Content of the confirmation dialog for revoking the registration token held in
    /// _pendingRevoke. It uses the same take-and-clear order as the runner dialogs.
    /// </summary>
    private RenderFragment RevokeTokenConfirmation(DeployCenterRunnersPageModel model) => (__builder) =>
    {
        // The token revoke dialog uses sequence numbers 1210 to 1239 and the same horizontal outer
        // stack as the runner dialogs.
        __builder.OpenComponent<global::BrinoRex.Blazor.Components.SxStack>(1210);
        __builder.AddComponentParameter(1211, "Orientation", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::BrinoRex.Blazor.Components.StackOrientation>(global::BrinoRex.Blazor.Components.StackOrientation.Horizontal));
        __builder.AddComponentParameter(1212, "Gap", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::BrinoRex.Blazor.Components.ControlSize>(global::BrinoRex.Blazor.Components.ControlSize.M));
        __builder.AddComponentParameter(1213, "Style", "min-width: 24rem;");
        __builder.AddAttribute(1214, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
            __builder3.OpenComponent<global::BrinoRex.Blazor.Components.SxTypography>(1215);
            __builder3.AddComponentParameter(1216, "Variant", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::BrinoRex.Blazor.Components.TypographyVariant>(global::BrinoRex.Blazor.Components.TypographyVariant.BodyStrong));
            __builder3.AddAttribute(1217, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                // The title comes from CancelRevokeTokenTitle.
                __builder4.AddContent(1218, BlazorLocalization_DeployCenter.CancelRevokeTokenTitle);
            }
            ));
            __builder3.CloseComponent();
            // A whitespace text node between the title and the button column.
            __builder3.AddMarkupContent(1219, "\n                                    ");
            __builder3.OpenComponent<global::BrinoRex.Blazor.Components.SxStack>(1220);
            __builder3.AddComponentParameter(1221, "Orientation", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::BrinoRex.Blazor.Components.StackOrientation>(global::BrinoRex.Blazor.Components.StackOrientation.Vertical));
            __builder3.AddComponentParameter(1222, "Gap", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::BrinoRex.Blazor.Components.ControlSize>(global::BrinoRex.Blazor.Components.ControlSize.M));
            __builder3.AddComponentParameter(1223, "HorizontalAlignment", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::BrinoRex.Blazor.Components.HorizontalAlignment>(global::BrinoRex.Blazor.Components.HorizontalAlignment.End));
            __builder3.AddAttribute(1224, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                // First button of the column: the outlined Cancel.
                __builder4.OpenComponent<global::BrinoRex.Blazor.Components.SxButton>(1225);
                __builder4.AddComponentParameter(1226, "Importance", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::BrinoRex.Blazor.Components.ButtonImportance>(global::BrinoRex.Blazor.Components.ButtonImportance.Outline));
                // Cancel drops the pending token without contacting the model.
                __builder4.AddComponentParameter(1227, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => _pendingRevoke = null)));
                // Fixed English label for cancelling the token revoke.
                __builder4.AddComponentParameter(1228, "AgentLabel", "Cancel revoking the registration token");
                __builder4.AddAttribute(1229, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                    // Shared Cancel text.
                    __builder5.AddContent(1230, BlazorLocalization_DeployCenter.Cancel);
                }
                ));
                __builder4.CloseComponent();
                __builder4.AddMarkupContent(1231, "\n                                        ");
                __builder4.OpenComponent<global::BrinoRex.Blazor.Components.SxButton>(1232);
                // Shares the "ban" icon with the access-revoke confirm.
                __builder4.AddComponentParameter(1233, "IconStart", "ban");
                // Danger background, as on the other destructive confirms.
                __builder4.AddComponentParameter(1234, "BackgroundColor", "var(--sx-colorStatusDanger)");
                __builder4.AddComponentParameter(1235, "Color", "var(--sx-colorNeutralForegroundOnBrand)");
                __builder4.AddComponentParameter(1236, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, async () =>
                {
                    // The token is copied before the field is cleared, so the Id is still
                    // available after the dialog closes.
                    var token = _pendingRevoke;
                    _pendingRevoke = null;
                    // A null token means there is nothing to revoke, and the call is skipped.
                    if (token is not null)
                    {
                        // RevokeTokenAsync receives the token's Id, not a runner Id.
                        // _pendingRevoke holds a token, not a runner. Exceptions are not caught
                        // here.
                        await model.RevokeTokenAsync(token.Id);
                    }
                }
                )));
                // Fixed English label for the confirm action.
                __builder4.AddComponentParameter(1237, "AgentLabel", "Confirm revoking the registration token");
                __builder4.AddAttribute(1238, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                    // Visible text from ConfirmRevokeToken.
                    __builder5.AddContent(1239, BlazorLocalization_DeployCenter.ConfirmRevokeToken);
                }
                ));
                __builder4.CloseComponent();
            }
            ));
            __builder3.CloseComponent();
        }
        ));
        // Closes the outer stack of the token revoke dialog.
        __builder.CloseComponent();
    };

    /// <summary>
    /// Content of the provisioning confirmation dialog. Unlike the other dialogs, the pending state
    /// here is a bool with no target object, so there is no Id and no null check.
    /// </summary>
    private RenderFragment ProvisioningConfirmation(DeployCenterRunnersPageModel model) => (__builder) =>
    {
        // Sequence numbers here run from 1245 to 1273, after the token revoke dialog's range.
        __builder.OpenComponent<global::BrinoRex.Blazor.Components.SxStack>(1245);
        __builder.AddComponentParameter(1246, "Orientation", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::BrinoRex.Blazor.Components.StackOrientation>(global::BrinoRex.Blazor.Components.StackOrientation.Horizontal));
        __builder.AddComponentParameter(1247, "Gap", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::BrinoRex.Blazor.Components.ControlSize>(global::BrinoRex.Blazor.Components.ControlSize.M));
        // This dialog has both a minimum and a maximum width. The other dialogs set only a 24rem
        // minimum.
        __builder.AddComponentParameter(1248, "Style", "min-width: 26rem; max-width: 36rem;");
        // The outer stack's child content holds the title and the button column, as in the other
        // dialogs.
        __builder.AddAttribute(1249, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
            __builder3.OpenComponent<global::BrinoRex.Blazor.Components.SxTypography>(1250);
            __builder3.AddComponentParameter(1251, "Variant", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::BrinoRex.Blazor.Components.TypographyVariant>(global::BrinoRex.Blazor.Components.TypographyVariant.BodyStrong));
            __builder3.AddAttribute(1252, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                // The title comes from CancelRunnerProvisioningTitle.
                __builder4.AddContent(1253, BlazorLocalization_DeployCenter.CancelRunnerProvisioningTitle);
            }
            ));
            __builder3.CloseComponent();
            __builder3.AddMarkupContent(1254, "\n                                    ");
            __builder3.OpenComponent<global::BrinoRex.Blazor.Components.SxStack>(1255);
            __builder3.AddComponentParameter(1256, "Orientation", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::BrinoRex.Blazor.Components.StackOrientation>(global::BrinoRex.Blazor.Components.StackOrientation.Vertical));
            __builder3.AddComponentParameter(1257, "Gap", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::BrinoRex.Blazor.Components.ControlSize>(global::BrinoRex.Blazor.Components.ControlSize.M));
            __builder3.AddComponentParameter(1258, "HorizontalAlignment", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::BrinoRex.Blazor.Components.HorizontalAlignment>(global::BrinoRex.Blazor.Components.HorizontalAlignment.End));
            __builder3.AddAttribute(1259, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                // Cancel button with Outline importance, matching the other dialogs.
                __builder4.OpenComponent<global::BrinoRex.Blazor.Components.SxButton>(1260);
                __builder4.AddComponentParameter(1261, "Importance", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::BrinoRex.Blazor.Components.ButtonImportance>(global::BrinoRex.Blazor.Components.ButtonImportance.Outline));
                // Cancel only resets the flag, which closes the dialog on re-render.
                __builder4.AddComponentParameter(1262, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => _pendingProvisioning = false)));
                // Fixed English label for the cancel action.
                __builder4.AddComponentParameter(1263, "AgentLabel", "Cancel runner provisioning");
                __builder4.AddAttribute(1264, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                    // Shared Cancel text.
                    __builder5.AddContent(1265, BlazorLocalization_DeployCenter.Cancel);
                }
                ));
                __builder4.CloseComponent();
                __builder4.AddMarkupContent(1266, "\n                                        ");
                __builder4.OpenComponent<global::BrinoRex.Blazor.Components.SxButton>(1267);
                // Primary importance styles this confirm as the main action instead of using the
                // danger colors of the destructive dialogs.
                __builder4.AddComponentParameter(1268, "Importance", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::BrinoRex.Blazor.Components.ButtonImportance>(global::BrinoRex.Blazor.Components.ButtonImportance.Primary));
                // The "rocket" icon is used only by this dialog's confirm button.
                __builder4.AddComponentParameter(1269, "IconStart", "rocket");
                __builder4.AddComponentParameter(1270, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, async () =>
                {
                    // The flag is reset before the awaited call, so the dialog closes while
                    // provisioning runs. No guard follows, so the model call happens on every
                    // confirm click that reaches this handler.
                    _pendingProvisioning = false;
                    // The call takes no arguments, so nothing from the dialog is passed to it. Any
                    // exception from RunRunnerProvisioningAsync is not caught in this handler.
                    await model.RunRunnerProvisioningAsync();
                }
                )));
                // This fixed English label names the VM product, while the visible text comes from
                // localization.
                __builder4.AddComponentParameter(1271, "AgentLabel", "Confirm Parallels VM runner provisioning");
                __builder4.AddAttribute(1272, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                    // Visible confirm text from ConfirmProvisionRunner, independent of the fixed
                    // label above.
                    __builder5.AddContent(1273, BlazorLocalization_DeployCenter.ConfirmProvisionRunner);
                }
                ));
                // Closes the Primary confirm button.
                __builder4.CloseComponent();
            }
            ));
            // Closes the vertical button column.
            __builder3.CloseComponent();
        }
        ));
        // Closes the outer stack of the provisioning dialog, the last frame this fragment emits.
        __builder.CloseComponent();
    };
}
