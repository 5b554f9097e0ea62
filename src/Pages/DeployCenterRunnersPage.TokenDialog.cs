/*
 * Builds the runner registration token dialog for the runners page by writing the Blazor render
 * tree by hand, and supplies small delegate factories that bind page-model calls for the drawer,
 * ACL list, notice and ACL save. The dialog has two modes. When the model holds a created token
 * value, it shows a one-time warning, the plain token and copy, download and dismiss buttons.
 * Otherwise it shows the create form: name, expiry and role fields, then a pipeline scope list
 * unless a provisioning token is being created, then cancel and create buttons. Form and token
 * state live on the model; only the _tokenCopied flag is held here, and it is cleared when the
 * token is dismissed or the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using BrinoRex.Blazor.Components;
using BrinoRex.DeployCenter.Admin.Services;

namespace BrinoRex.DeployCenter.Admin.Pages;

public partial class DeployCenterRunnersPage : LocalizedComponentBase
{
    /// <summary>
    /// Each of these factories wraps one model call in a delegate bound to the given model, so
    /// markup can pass the call as a component parameter. Every call builds a new delegate
    /// instance.
    /// </summary>
    private Action DrawerCloseHandler(DeployCenterRunnersPageModel model) => () => HandleDrawerClose(model);

    private Func<Guid, string> AclPipelineLabel(DeployCenterRunnersPageModel model) => id => model.PipelineName(id);

    private Action<IEnumerable<Guid>> AclSelectionChanged(DeployCenterRunnersPageModel model) => v => model.SetAclDraft(v);

    /// <summary>
    /// The fragment reads model.Notice when it renders, not when the fragment is created, so it
    /// always shows the current notice.
    /// </summary>
    private RenderFragment NoticeContent(DeployCenterRunnersPageModel model) => builder => builder.AddContent(880, model.Notice);

    private Func<Task> SaveAclHandler(DeployCenterRunnersPageModel model) => async () => await model.SaveAclAsync();

    /// <summary>
    /// Only the transition to closed does any work; an open value of true is ignored. The copied
    /// flag is reset before the close is awaited, so a token shown later starts without the
    /// "Copied" caption.
    /// </summary>
    private async Task HandleTokenDialogOpenChanged(DeployCenterRunnersPageModel model, bool open)
    {
        if (!open)
        {
            _tokenCopied = false;
            await model.CloseTokenDialogAsync();
        }
    }

    /// <summary>
    /// Wraps the dialog content in a vertical stack with a fixed width range. The content is built
    /// through a nested fragment, so model state is read when the stack renders its children.
    /// </summary>
    private RenderFragment TokenDialogBody(DeployCenterRunnersPageModel model) => builder =>
    {
        builder.OpenComponent<SxStack>(966);
        builder.AddComponentParameter(967, "Orientation", StackOrientation.Vertical);
        builder.AddComponentParameter(968, "Gap", ControlSize.Medium);
        builder.AddComponentParameter(969, "Style", "min-width: 26rem; max-width: 34rem;");
        builder.AddAttribute(970, "ChildContent", (RenderFragment)(content => RenderTokenDialogContent(content, model)));
        builder.CloseComponent();
    };

    private void RenderTokenDialogContent(RenderTreeBuilder builder, DeployCenterRunnersPageModel model)
    {
        // Reading the token into a local means the null check and the displayed text use the same
        // value.
        var createdToken = model.CreatedTokenValue;
        // A non-null token puts the dialog in one-time view. The early return at the end of this
        // branch keeps the create form from rendering below the token.
        if (createdToken is not null)
        {
            builder.OpenElement(971, "div");
            builder.AddAttribute(972, "class", "sx-dcr-token-warning");
            builder.AddAttribute(973, "role", "alert");
            builder.OpenComponent<SxIcon>(974);
            builder.AddComponentParameter(975, "Name", "triangle-exclamation");
            builder.AddComponentParameter(976, "Size", IconSize.Medium);
            builder.CloseComponent();
            builder.OpenElement(978, "span");
            builder.AddContent(979, L["DeployCenterAdmin.Runners.Tokens.OneTimeHint"]);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(981, "div");
            builder.AddAttribute(982, "class", "sx-dcr-token-plain");
            // Stable test hook for locating the plain token text.
            builder.AddAttribute(983, "data-testid", "one-time-runner-token");
            builder.AddContent(984, createdToken);
            builder.CloseElement();

            builder.OpenComponent<SxStack>(986);
            builder.AddComponentParameter(987, "Orientation", StackOrientation.Horizontal);
            builder.AddComponentParameter(988, "Gap", ControlSize.Medium);
            builder.AddComponentParameter(989, "HorizontalAlignment", HorizontalAlignment.End);
            builder.AddComponentParameter(990, "VerticalAlignment", VerticalAlignment.Center);
            builder.AddAttribute(991, "ChildContent", (RenderFragment)(actions => RenderCreatedTokenActions(actions, model)));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<SxInput>(1018);
        builder.AddComponentParameter(1019, "Value", model.NewTokenName);
        // A null value from the input is stored as an empty string, so the model's name never
        // becomes null through this field.
        builder.AddComponentParameter(1020, "ValueChanged", EventCallback.Factory.Create<string>(this, (Action<string>)(v => model.NewTokenName = v ?? "")));
        builder.AddComponentParameter(1021, "Immediate", true);
        builder.AddComponentParameter(1022, "Placeholder", L["DeployCenterAdmin.Runners.Tokens.Name"]);
        builder.AddComponentParameter(1023, "AriaLabel", L["DeployCenterAdmin.Runners.Tokens.Name"]);
        builder.CloseComponent();
        // A name error renders directly under the name input. Base 1024 makes AddAlertCaption use
        // 1024 to 1028, and the error text uses 1029.
        if (model.NewTokenNameError is not null)
        {
            AddAlertCaption(builder, 1024, error => error.AddContent(1029, model.NewTokenNameError));
        }

        builder.OpenComponent<SxInput>(1030);
        builder.AddComponentParameter(1031, "Value", model.NewTokenExpiresAt);
        builder.AddComponentParameter(1032, "ValueChanged", EventCallback.Factory.Create<string>(this, (Action<string>)(v => model.NewTokenExpiresAt = v ?? "")));
        builder.AddComponentParameter(1033, "Immediate", true);
        builder.AddComponentParameter(1034, "Placeholder", L["DeployCenterAdmin.Runners.Tokens.ExpiresAt"]);
        builder.AddComponentParameter(1035, "AriaLabel", L["DeployCenterAdmin.Runners.Tokens.ExpiresAt"]);
        builder.AddComponentParameter(1036, "Style", "font-family: var(--sx-fontFamilyMonospace);");
        builder.CloseComponent();

        // Roles are limited to two fixed strings, and clearing is turned off. If a null value
        // still arrives, the model falls back to "execution".
        builder.OpenComponent<SxSelect<string>>(1038);
        builder.AddComponentParameter(1039, "Options", new[] { "execution", "provisioner" });
        builder.AddComponentParameter(1040, "Value", model.NewTokenRole);
        builder.AddComponentParameter(1041, "ValueChanged", EventCallback.Factory.Create<string>(this, (Action<string>)(v => model.NewTokenRole = v ?? "execution")));
        // TokenRoleLabel turns each role string into its displayed label.
        builder.AddComponentParameter(1042, "LabelSelector", new Func<string, string>(TokenRoleLabel));
        builder.AddComponentParameter(1043, "AllowClear", false);
        builder.AddComponentParameter(1044, "AriaLabel", L["DeployCenterAdmin.Runners.Tokens.Role"]);
        builder.CloseComponent();
        // The expiry error is written after the role select. Its caption uses 1045 to 1049, and
        // the message uses 1050.
        if (model.NewTokenExpiresAtError is not null)
        {
            AddAlertCaption(builder, 1045, error => error.AddContent(1050, model.NewTokenExpiresAtError));
        }

        // The pipeline scope section is skipped entirely while a provisioning token is being
        // created.
        if (!model.CreatingProvisioningToken)
        {
            builder.OpenComponent<SxTypography>(1051);
            builder.AddComponentParameter(1052, "Variant", TypographyVariant.Body);
            builder.AddAttribute(1053, "ChildContent", (RenderFragment)(text => text.AddContent(1054, L["DeployCenterAdmin.Runners.Tokens.PipelineScope"])));
            builder.CloseComponent();

            builder.OpenComponent<SxTypography>(1056);
            builder.AddComponentParameter(1057, "Variant", TypographyVariant.Caption);
            builder.AddComponentParameter(1058, "Style", "color: var(--sx-colorNeutralForeground3);");
            builder.AddAttribute(1059, "ChildContent", (RenderFragment)(text => text.AddContent(1060, L["DeployCenterAdmin.Runners.Tokens.PipelineScopeHint"])));
            builder.CloseComponent();

            // With no pipelines, an alert caption replaces the listbox, so no scope can be picked.
            if (model.Pipelines.Count == 0)
            {
                AddAlertCaption(builder, 1061, text => text.AddContent(1066, L["DeployCenterAdmin.Runners.Tokens.PipelineScopeEmpty"]));
            }
            else
            {
                builder.OpenComponent<SxListbox<Guid>>(1067);
                builder.AddComponentParameter(1068, "Multiple", true);
                builder.AddComponentParameter(1069, "Class", "sx-dcr-acl-list");
                // Items are pipeline ids, and PipelineName turns each id into its visible label.
                // Selection changes go through SetNewTokenPipelineScope rather than writing the
                // model's list directly.
                builder.AddComponentParameter(1070, "Items", model.Pipelines.Select(pipeline => pipeline.Id));
                builder.AddComponentParameter(1071, "LabelSelector", new Func<Guid, string>(id => model.PipelineName(id)));
                builder.AddComponentParameter(1072, "SelectedOptions", model.NewTokenAllowedPipelineIds);
                builder.AddComponentParameter(1073, "SelectedOptionsChanged", EventCallback.Factory.Create<IEnumerable<Guid>>(this, (Action<IEnumerable<Guid>>)(v => model.SetNewTokenPipelineScope(v))));
                builder.AddComponentParameter(1074, "Height", "9rem");
                builder.AddComponentParameter(1075, "AriaLabel", L["DeployCenterAdmin.Runners.Tokens.PipelineScope"]);
                builder.CloseComponent();
            }

            // The scope error is shown whether or not the listbox was rendered.
            if (model.NewTokenPipelineScopeError is not null)
            {
                AddAlertCaption(builder, 1076, error => error.AddContent(1081, model.NewTokenPipelineScopeError));
            }
        }

        // The action row is built in every form-mode render, whichever fields appeared above it.
        builder.OpenComponent<SxStack>(1082);
        builder.AddComponentParameter(1083, "Orientation", StackOrientation.Horizontal);
        builder.AddComponentParameter(1084, "Gap", ControlSize.Medium);
        builder.AddComponentParameter(1085, "HorizontalAlignment", HorizontalAlignment.End);
        builder.AddAttribute(1086, "ChildContent", (RenderFragment)(actions => RenderTokenFormActions(actions, model)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders the button row for the one-time token view. Copy and download both pass the model to
    /// their handlers, and the primary button dismisses the token.
    /// </summary>
    private void RenderCreatedTokenActions(RenderTreeBuilder builder, DeployCenterRunnersPageModel model)
    {
        // The "copied" caption only appears after a copy. The flag is reset on dismiss and on
        // dialog close, so a later token never starts out marked as copied.
        if (_tokenCopied)
        {
            builder.OpenComponent<SxTypography>(992);
            builder.AddComponentParameter(993, "Variant", TypographyVariant.Caption);
            builder.AddAttribute(994, "ChildContent", (RenderFragment)(text => text.AddContent(995, L["DeployCenterAdmin.Runners.Tokens.Copied"])));
            builder.CloseComponent();
        }

        builder.OpenComponent<SxButton>(996);
        builder.AddComponentParameter(997, "Importance", ButtonImportance.Secondary);
        builder.AddComponentParameter(998, "IconStart", "copy");
        // The callback is created with this component as receiver, so the component re-renders
        // once the copy task finishes. That render is what shows the "Copied" caption.
        builder.AddComponentParameter(999, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CopyTokenAsync(model)));
        builder.AddComponentParameter(1000, "AgentLabel", "Copy the one-time registration token to the clipboard");
        builder.AddAttribute(1001, "ChildContent", (RenderFragment)(text => text.AddContent(1002, L["DeployCenterAdmin.Runners.Tokens.Copy"])));
        builder.CloseComponent();

        builder.OpenComponent<SxButton>(1004);
        builder.AddComponentParameter(1005, "Importance", ButtonImportance.Secondary);
        builder.AddComponentParameter(1006, "IconStart", "download");
        builder.AddComponentParameter(1007, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DownloadTokenFileAsync(model)));
        builder.AddComponentParameter(1008, "AgentLabel", "Download the one-time registration token as an installer file");
        builder.AddAttribute(1009, "ChildContent", (RenderFragment)(text => text.AddContent(1010, L["DeployCenterAdmin.Runners.Tokens.Download"])));
        builder.CloseComponent();

        builder.OpenComponent<SxButton>(1012);
        builder.AddComponentParameter(1013, "Importance", ButtonImportance.Primary);
        // The flag is cleared before the dismiss is awaited, so the render after dismissal does
        // not carry the copied state over.
        builder.AddComponentParameter(1014, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
        {
            _tokenCopied = false;
            await model.DismissCreatedTokenAsync();
        }));
        builder.AddComponentParameter(1015, "AgentLabel", "Dismiss the one-time registration token");
        builder.AddAttribute(1016, "ChildContent", (RenderFragment)(text => text.AddContent(1017, L["DeployCenterAdmin.Runners.Tokens.Close"])));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders the form's Cancel and Create buttons. Cancel closes the dialog through the same
    /// model call that HandleTokenDialogOpenChanged uses.
    /// </summary>
    private void RenderTokenFormActions(RenderTreeBuilder builder, DeployCenterRunnersPageModel model)
    {
        builder.OpenComponent<SxButton>(1087);
        builder.AddComponentParameter(1088, "Importance", ButtonImportance.Secondary);
        builder.AddComponentParameter(1089, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await model.CloseTokenDialogAsync()));
        builder.AddComponentParameter(1090, "AgentLabel", "Cancel creating the registration token");
        builder.AddAttribute(1091, "ChildContent", (RenderFragment)(text => text.AddContent(1092, L["Common.Cancel"])));
        builder.CloseComponent();

        builder.OpenComponent<SxButton>(1094);
        builder.AddComponentParameter(1095, "Importance", ButtonImportance.Primary);
        builder.AddComponentParameter(1096, "IconStart", "plus");
        // Create is disabled while the model is loading or when CanSubmitToken is false. For
        // example, if Loading is false and CanSubmitToken is false, the button is still disabled.
        builder.AddComponentParameter(1097, "Disabled", model.Loading || !model.CanSubmitToken);
        builder.AddComponentParameter(1098, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => model.CreateTokenAsync()));
        builder.AddComponentParameter(1099, "AgentLabel", "Create the registration token");
        builder.AddAttribute(1100, "ChildContent", (RenderFragment)(text => text.AddContent(1101, L["DeployCenterAdmin.Runners.Tokens.Submit"])));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders a danger-colored caption with an alert role around the given content. It uses five
    /// sequence numbers, from sequence to sequence + 4, so callers must leave that range free. For
    /// example, base 1061 uses 1061 to 1065, and the content inside uses 1066.
    /// </summary>
    private static void AddAlertCaption(RenderTreeBuilder builder, int sequence, RenderFragment content)
    {
        builder.OpenComponent<SxTypography>(sequence);
        builder.AddComponentParameter(sequence + 1, "Variant", TypographyVariant.Caption);
        builder.AddComponentParameter(sequence + 2, "role", "alert");
        builder.AddComponentParameter(sequence + 3, "Style", "color: var(--sx-colorStatusDangerForeground1);");
        builder.AddAttribute(sequence + 4, "ChildContent", content);
        builder.CloseComponent();
    }
}
