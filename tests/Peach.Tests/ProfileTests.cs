/*
 * Checks the user details page of the signed-in administrator: its markup, the background profile
 * save, and the password change form. InitializeAsync signs the administrator in and records their
 * ID, and every URL here is built from that ID.
 */
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Peach.Tests;

public class ProfileTests : IAsyncLifetime
{
    private readonly PeachFactory _factory = new();
    private HttpClient _client = null!;
    private int _adminId;

    public async Task InitializeAsync()
    {
        _client = await _factory.AdminClientAsync();
        // Only the administrator exists, so Assert.Single yields their ID.
        _adminId = Assert.Single(_factory.Context.Users).ID;
    }

    public async Task DisposeAsync() => await _factory.DisposeAsync();

    [Fact]
    public async Task TheProfilePageShowsTheUserAndSavesDetailsInTheBackground()
    {
        var page = await _client.GetStringAsync($"/Users/Details/{_adminId}");
        Assert.Contains(PeachFactory.AdminEmail, page);
        Assert.Contains("id=\"settings-tab\"", page);
        // The overview pane is closed before the settings pane opens, so Settings is not hidden inside it.
        var overview = page[page.LastIndexOf("<div", page.IndexOf("id=\"overview\""))..page.LastIndexOf("<div", page.IndexOf("id=\"settings\""))];
        Assert.Equal(Regex.Matches(overview, "<div").Count, Regex.Matches(overview, "</div>").Count);

        // Posted by hand with a token from the details page; the reply is JSON with a success
        // flag, not a redirect.
        var response = await _client.PostAsync("/Users/UpdateProfile", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["__RequestVerificationToken"] = await PeachFactory.TokenAsync(_client, $"/Users/Details/{_adminId}"),
            ["Name"] = "Ada",
        }));

        Assert.True(JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.GetProperty("success").GetBoolean());
        // The name Ada is stored as NormalizedName ADA, and the page heading then shows that
        // normalized form.
        Assert.Equal("ADA", _factory.Context.GetUserByID(_adminId).NormalizedName);
        Assert.Contains("<h4 class=\"mb-1\">ADA</h4>", await _client.GetStringAsync($"/Users/Details/{_adminId}"));
    }

    [Fact]
    public async Task ThePasswordFormPostsBackToThePageAndChangesThePassword()
    {
        var url = $"/Users/Details/{_adminId}";
        // A mismatched confirmation redirects back to the same details URL, which then shows the
        // error. The current password stays valid, as the next post relies on.
        var mismatch = await PeachFactory.PostFormAsync(_client, url, new() { ["CurrentPassword"] = PeachFactory.AdminPassword, ["NewPassword"] = "N3w!Passw0rd", ["ConfirmPassword"] = "other" });
        Assert.Equal(url, mismatch.Headers.Location!.OriginalString);
        Assert.Contains("do not match", await _client.GetStringAsync(url));

        await PeachFactory.PostFormAsync(_client, url, new() { ["CurrentPassword"] = PeachFactory.AdminPassword, ["NewPassword"] = "N3w!Passw0rd", ["ConfirmPassword"] = "N3w!Passw0rd" });

        Assert.Contains("Your password was changed.", await _client.GetStringAsync(url));
        // A new client signing in with the new password is redirected, which is how a successful
        // sign-in answers.
        Assert.Equal(HttpStatusCode.Redirect, (await _factory.SignInAsync(_factory.NewClient(), PeachFactory.AdminEmail, "N3w!Passw0rd")).StatusCode);
    }
}
