using System.Net;
using System.Text.Json;

namespace BrinoRex.DeployCenter.Admin.Services;

/// <summary>
/// Turns the raw error body of a failed Deploy Center call into what the pages show: a readable
/// message, or the per-field messages of a validation problem.
/// </summary>
public static class DeployCenterApiErrors
{
    /// <summary>
    /// A readable message for a failed call: the problem's detail, its field messages or title, or
    /// the plain body, prefixed by the status; never null.
    /// </summary>
    public static string ToMessage(string? errorBody, HttpStatusCode? statusCode)
    {
        string? detail = string.IsNullOrWhiteSpace(errorBody) ? null : ReadProblem(errorBody) ?? errorBody.Trim();
        if (statusCode is not { } status)
        {
            // No response at all: the client put the exception message in the body.
            return detail ?? "The Deploy Center API could not be reached.";
        }

        string prefix = $"Request failed ({(int)status} {status})";
        return detail is null ? prefix + "." : $"{prefix}: {detail}";
    }

    /// <summary>
    /// The <c>errors</c> object of a validation-problem body, keyed by lower-cased field name with
    /// each field's messages joined; empty for any other body.
    /// </summary>
    public static IReadOnlyDictionary<string, string> ParseValidationErrors(string? errorBody)
    {
        var result = new Dictionary<string, string>(StringComparer.Ordinal);
        if (TryParse(errorBody) is { } root && root.TryGetProperty("errors", out JsonElement errors) && errors.ValueKind == JsonValueKind.Object)
        {
            foreach (JsonProperty field in errors.EnumerateObject())
            {
                string messages = field.Value.ValueKind == JsonValueKind.Array
                    ? string.Join(" ", field.Value.EnumerateArray().Select(m => m.ToString()))
                    : field.Value.ToString();
                result[field.Name.ToLowerInvariant()] = messages;
            }
        }

        return result;
    }

    /// <summary>The message a problem body carries: its detail, else its field messages, else its title.</summary>
    private static string? ReadProblem(string errorBody)
    {
        if (TryParse(errorBody) is not { } root)
        {
            return null;
        }

        if (root.TryGetProperty("detail", out JsonElement detail) && detail.ValueKind == JsonValueKind.String)
        {
            return detail.GetString();
        }

        IReadOnlyDictionary<string, string> fields = ParseValidationErrors(errorBody);
        if (fields.Count > 0)
        {
            return string.Join(" ", fields.Values);
        }

        return root.TryGetProperty("title", out JsonElement title) && title.ValueKind == JsonValueKind.String
            ? title.GetString()
            : null;
    }

    /// <summary>The body's root object, or null when the body is not a JSON object.</summary>
    private static JsonElement? TryParse(string? body)
    {
        if (string.IsNullOrWhiteSpace(body) || body.TrimStart()[0] != '{')
        {
            return null;
        }

        try
        {
            using JsonDocument document = JsonDocument.Parse(body);
            return document.RootElement.Clone();
        }
        catch (JsonException)
        {
            return null;
        }
    }
}
