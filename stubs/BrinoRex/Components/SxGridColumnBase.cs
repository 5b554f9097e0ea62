// Stand-in base of the data grid's columns: a column registers with its grid and renders one cell per item.
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;

namespace BrinoRex.Blazor.Components;

/// <summary>A column of <see cref="SxDataGrid{TItem}"/>.</summary>
public abstract class SxGridColumnBase<TItem> : ComponentBase, IDisposable
{
    [CascadingParameter] private SxDataGrid<TItem>? Grid { get; set; }

    [Parameter] public string? Title { get; set; }
    [Parameter] public string? Width { get; set; }
    [Parameter] public string? HeaderClass { get; set; }
    [Parameter] public string? CellClass { get; set; }
    [Parameter] public DataGridAlign? Align { get; set; }

    /// <summary>The cell of one item.</summary>
    internal abstract RenderFragment Cell(TItem item);

    /// <inheritdoc />
    protected override void OnInitialized() => Grid?.Add(this);

    /// <inheritdoc />
    public void Dispose() => Grid?.Remove(this);
}

/// <summary>A column whose cells come from a template.</summary>
public sealed class SxTemplateColumn<TItem> : SxGridColumnBase<TItem>
{
    [Parameter] public RenderFragment<TItem>? ChildContent { get; set; }

    internal override RenderFragment Cell(TItem item) => ChildContent?.Invoke(item) ?? (_ => { });
}

/// <summary>A column showing one property.</summary>
public sealed class SxPropertyColumn<TItem, TProperty> : SxGridColumnBase<TItem>
{
    private Expression<Func<TItem, TProperty>>? _compiledFrom;
    private Func<TItem, TProperty>? _getter;

    [Parameter, EditorRequired] public Expression<Func<TItem, TProperty>> Property { get; set; } = null!;

    internal override RenderFragment Cell(TItem item)
    {
        if (!ReferenceEquals(_compiledFrom, Property))
        {
            _compiledFrom = Property;
            _getter = Property.Compile();
        }

        return builder => builder.AddContent(0, _getter!(item)?.ToString());
    }
}

/// <summary>A column with a header text whose cells are a text or a template.</summary>
public sealed class SxDataGridColumn<TItem> : SxGridColumnBase<TItem>
{
    [Parameter] public string? Header { get; set; }
    [Parameter] public Func<TItem, string>? CellTemplate { get; set; }
    [Parameter] public RenderFragment<TItem>? ChildContent { get; set; }

    /// <inheritdoc />
    protected override void OnParametersSet() => Title = Header;

    internal override RenderFragment Cell(TItem item)
        => CellTemplate is not null ? builder => builder.AddContent(0, CellTemplate(item)) : ChildContent?.Invoke(item) ?? (_ => { });
}
