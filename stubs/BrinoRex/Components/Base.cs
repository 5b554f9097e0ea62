// Stand-in for the maker's component bases: localized pages, shared component parameters, the model host and the role guard.
using BrinoRex.Blazor.Presentation;
using BrinoRex.Core.Identity;
using BrinoRex.Core.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace BrinoRex.Blazor.Components
{
    /// <summary>Base of the module's pages: gives them <see cref="L"/>.</summary>
    public abstract class LocalizedComponentBase : ComponentBase, IDisposable
    {
        /// <summary>The localized texts.</summary>
        public BrinoRexLocalizer L { get; } = new();

        /// <summary>Releases what the page holds.</summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <inheritdoc />
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>Base of the Sx components: attributes of other dialects are taken and plain values passed to the root element.</summary>
    public abstract class SxComponentBase : ComponentBase
    {
        [Parameter(CaptureUnmatchedValues = true)]
        public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

        /// <summary>The captured attributes a browser element can hold (strings, numbers, flags).</summary>
        protected IEnumerable<KeyValuePair<string, object>> Attrs =>
            AdditionalAttributes?.Where(a => a.Value is string or bool || a.Value?.GetType().IsPrimitive == true) ?? [];
    }

    /// <summary>Creates a page model with the page's factory, starts it, re-renders on its changes and disposes it.</summary>
    public sealed class SxModelHost<TModel> : ComponentBase, IAsyncDisposable
        where TModel : SxPageModel
    {
        private TModel? _model;
        private string? _key;
        private CancellationTokenSource? _cts;

        [Inject] private IServiceProvider Services { get; set; } = null!;

        [Parameter] public string? ModelKey { get; set; }
        [Parameter, EditorRequired] public Func<IServiceProvider, TModel> ModelFactory { get; set; } = null!;
        [Parameter] public RenderFragment<TModel>? ChildContent { get; set; }

        /// <inheritdoc />
        protected override async Task OnParametersSetAsync()
        {
            if (_model is not null && _key == ModelKey)
            {
                return;
            }

            await ReleaseAsync();
            _key = ModelKey;
            _cts = new CancellationTokenSource();
            _model = ModelFactory(Services);
            _model.Changed += OnModelChanged;
            await _model.InitializeAsync(new SxPresentationModelContext(), _cts.Token);
        }

        /// <inheritdoc />
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (_model is not null && ChildContent is not null)
            {
                builder.AddContent(0, ChildContent(_model));
            }
        }

        private void OnModelChanged() => _ = InvokeAsync(StateHasChanged);

        private async Task ReleaseAsync()
        {
            if (_model is null)
            {
                return;
            }

            _model.Changed -= OnModelChanged;
            _cts?.Cancel();
            _cts?.Dispose();
            await _model.DisposeAsync();
            _model = null;
        }

        /// <inheritdoc />
        public async ValueTask DisposeAsync() => await ReleaseAsync();
    }
}

namespace BrinoRex.Blazor.Components.Identity
{
    /// <summary>Shows its content only to a user holding one of <see cref="Roles"/>.</summary>
    public sealed class SxAuthGuard : ComponentBase
    {
        [Inject] private ICurrentUser User { get; set; } = null!;

        [Parameter] public IReadOnlyList<string>? Roles { get; set; }
        [Parameter] public bool RedirectToLogin { get; set; }
        [Parameter] public RenderFragment? ChildContent { get; set; }
        [Parameter] public RenderFragment? UnauthorizedContent { get; set; }

        /// <inheritdoc />
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            bool allowed = Roles is not { Count: > 0 } || Roles.Any(r => User.Roles.Contains(r, StringComparer.OrdinalIgnoreCase));
            builder.AddContent(0, allowed ? ChildContent : UnauthorizedContent);
        }
    }
}
