// Stand-in for the maker's presentation models: page state objects that SxModelHost creates, starts and disposes.
namespace BrinoRex.Blazor.Presentation;

/// <summary>What the host hands a model when it starts it.</summary>
public sealed class SxPresentationModelContext;

/// <summary>Base of page models: state plus a change signal the host re-renders on.</summary>
public abstract class SxPageModel : IAsyncDisposable
{
    /// <summary>Raised by <see cref="NotifyChanged"/>.</summary>
    internal event Action? Changed;

    /// <summary>Tells the host the state changed; safe from any thread.</summary>
    protected void NotifyChanged() => Changed?.Invoke();

    /// <summary>Starts the model once it is shown.</summary>
    protected virtual ValueTask OnInitializeAsync(SxPresentationModelContext context, CancellationToken cancellationToken)
        => ValueTask.CompletedTask;

    /// <summary>Releases what the model holds.</summary>
    protected virtual ValueTask DisposeAsyncCore() => ValueTask.CompletedTask;

    internal ValueTask InitializeAsync(SxPresentationModelContext context, CancellationToken cancellationToken)
        => OnInitializeAsync(context, cancellationToken);

    /// <inheritdoc />
    public async ValueTask DisposeAsync()
    {
        Changed = null;
        await DisposeAsyncCore().ConfigureAwait(false);
        GC.SuppressFinalize(this);
    }
}
