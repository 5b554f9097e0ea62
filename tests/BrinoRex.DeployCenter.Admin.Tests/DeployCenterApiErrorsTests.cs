/*
 * Tests for how DeployCenterApiErrors turns an HTTP error body into field errors and a one-line
 * message. ParseValidationErrors reads the "errors" object of a validation problem body and gives
 * an empty result for any other body. ToMessage prefers the body's detail, then all field
 * messages, then its title, then the trimmed raw body. A status code adds a "Request failed (code
 * Name)" prefix, and a null status takes the body as a plain message or falls back to a fixed
 * text.
 */
using System.Net;
using BrinoRex.DeployCenter.Admin.Services;

namespace BrinoRex.DeployCenter.Admin.Tests;

public sealed class DeployCenterApiErrorsTests
{
    /// <summary>
    /// Shared by both tests: two messages under Name and one under EnvironmentKey, with a title but
    /// no detail.
    /// </summary>
    private const string Validation = """{"title":"One or more validation errors occurred.","status":400,"errors":{"Name":["Name is required.","Name is too long."],"EnvironmentKey":["Taken."]}}""";

    [Fact]
    public void Validation_errors_are_keyed_lower_case_with_messages_joined()
    {
        var errors = DeployCenterApiErrors.ParseValidationErrors(Validation);

        // Keys come out lower-cased ("EnvironmentKey" becomes "environmentkey"), and the messages
        // of one field are joined with a single space.
        Assert.Equal("Name is required. Name is too long.", errors["name"]);
        Assert.Equal("Taken.", errors["environmentkey"]);
    }

    /// <summary>
    /// An absent, empty, plain-text, non-validation or malformed body gives an empty dictionary,
    /// not an exception.
    /// </summary>
    [Theory]
    [InlineData(null)]
    [InlineData("")]
    [InlineData("Service Unavailable")]
    [InlineData("""{"title":"Not Found","status":404}""")]
    [InlineData("{not json")]
    public void Other_bodies_give_no_validation_errors(string? body)
        => Assert.Empty(DeployCenterApiErrors.ParseValidationErrors(body));

    /// <summary>
    /// Worked cases: Validation has no detail, so the messages of both fields are joined in order;
    /// a 404 body with only a title shows that title; a blank 500 body ends right after the
    /// parenthesis with a period; a null status passes the text through unchanged; null body and
    /// status give the fixed text.
    /// </summary>
    [Theory]
    [InlineData("""{"title":"Conflict","detail":"Pipeline has executions."}""", HttpStatusCode.Conflict, "Request failed (409 Conflict): Pipeline has executions.")]
    [InlineData(Validation, HttpStatusCode.BadRequest, "Request failed (400 BadRequest): Name is required. Name is too long. Taken.")]
    [InlineData("""{"title":"Not Found","status":404}""", HttpStatusCode.NotFound, "Request failed (404 NotFound): Not Found")]
    [InlineData("  engine down  ", HttpStatusCode.BadGateway, "Request failed (502 BadGateway): engine down")]
    [InlineData("", HttpStatusCode.InternalServerError, "Request failed (500 InternalServerError).")]
    [InlineData("Connection refused (127.0.0.1:9)", null, "Connection refused (127.0.0.1:9)")]
    [InlineData(null, null, "The Deploy Center API could not be reached.")]
    public void Messages_prefer_detail_then_field_messages_then_title_then_the_body(string? body, HttpStatusCode? status, string expected)
        => Assert.Equal(expected, DeployCenterApiErrors.ToMessage(body, status));
}
