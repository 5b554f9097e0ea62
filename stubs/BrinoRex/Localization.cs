// Stand-in for the maker's localization: flat JSON string tables embedded in a module assembly.
using System.Globalization;
using System.Reflection;
using System.Text.Json;

namespace BrinoRex.Core.Localization;

/// <summary>Reads <c>&lt;prefix&gt;.&lt;culture&gt;.json</c> resources (flat key → text) from an assembly.</summary>
public sealed class EmbeddedResourceProvider(Assembly assembly, string prefix, int priority)
{
    private readonly Dictionary<string, IReadOnlyDictionary<string, string>?> _tables = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Higher priorities win over lower ones.</summary>
    public int Priority => priority;

    /// <summary>The text of a key in one culture, or null when that culture has no table or no such key.</summary>
    public string? Find(string key, string culture)
    {
        lock (_tables)
        {
            if (!_tables.TryGetValue(culture, out var table))
            {
                using var stream = assembly.GetManifestResourceStream($"{prefix}.{culture}.json");
                table = stream is null ? null : JsonSerializer.Deserialize<Dictionary<string, string>>(stream);
                _tables[culture] = table;
            }

            return table?.GetValueOrDefault(key);
        }
    }
}

/// <summary>Looks keys up in the registered providers: the current UI culture, its parent, then "en"; a missing key shows itself.</summary>
public sealed class BrinoRexLocalizer
{
    private static readonly List<EmbeddedResourceProvider> Providers = [];

    /// <summary>Registers a provider for every localizer.</summary>
    public static void AddProvider(EmbeddedResourceProvider provider)
    {
        lock (Providers)
        {
            Providers.Add(provider);
            Providers.Sort((a, b) => b.Priority.CompareTo(a.Priority));
        }
    }

    /// <summary>The text of a key.</summary>
    public string this[string key] => Lookup(key);

    /// <summary>The text of a key with its <c>{0}</c> placeholders filled.</summary>
    public string this[string key, params object[] args] => string.Format(CultureInfo.CurrentCulture, Lookup(key), args);

    private static string Lookup(string key)
    {
        var culture = CultureInfo.CurrentUICulture;
        string[] cultures = [culture.Name, culture.Parent.Name, "en"];
        lock (Providers)
        {
            foreach (var name in cultures.Where(c => c.Length > 0).Distinct())
            {
                foreach (var provider in Providers)
                {
                    if (provider.Find(key, name) is { } text)
                    {
                        return text;
                    }
                }
            }
        }

        return key;
    }
}
