/*
 * Renders the profile page for one User model as HTML: an avatar card, a tab strip, an overview
 * pane with name, email and phone, a settings pane with two POST forms, a fixed activity list, and
 * a closing script block. ExecuteAsync writes everything in document order, taking labels from the
 * injected T localizer and values from Model. Each form goes through the same sequence: open a
 * tag-helper scope, attach the form helpers, run them, write their output, close the scope. Begin
 * and End calls must stay paired. The script receives localized strings serialized as JSON and
 * submits the details form over AJAX instead of a full page post.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System.Security.Claims;

    /// <summary>
    /// Binds this page class to the view path "/Views/Users/Details.cshtml" so the Razor host can
    /// find it by that identifier; the second attribute makes a metadata update produce a new type
    /// rather than patch this one in place.
    /// </summary>
    [Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Users/Details.cshtml")]
    [System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Users_Details : Microsoft.AspNetCore.Mvc.Razor.RazorPage<Peach.Core.DatabaseContext.User>
    {
        /// <summary>
        /// Context of the form element currently being processed. Begin replaces it with a new
        /// context and End hands back the enclosing one, so after each form it no longer points at
        /// that form.
        /// </summary>
        private Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private string __tagHelperStringValueBuffer;
        /// <summary>
        /// Backing store for the lazily built scope manager; it stays null until the first form is
        /// rendered.
        /// </summary>
        private Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// Wires the scope manager to the page's writing-scope methods, so a form body's markup is
        /// captured into a buffer for the tag helpers instead of going straight to the response.
        /// </summary>
        private Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                // Built on first access only; later forms in the same render reuse the same
                // manager and therefore the same scope stack.
                if (__backed__tagHelperScopeManager == null)
                {
                    __backed__tagHelperScopeManager = new Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        /// <summary>
        /// Shared across all renders because it is static and never changes. The id value is an
        /// HtmlString, so it is emitted without further encoding.
        /// </summary>
        private static readonly Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("id", new Microsoft.AspNetCore.Html.HtmlString("updateDetailsForm"), Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// The same "post" attribute instance serves both forms; its Value is a plain string
        /// because it is also cast and assigned to FormTagHelper.Method.
        /// </summary>
        private static readonly Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("method", "post", Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_2 = new Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("id", new Microsoft.AspNetCore.Html.HtmlString("changePasswordForm"), Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Reassigned for each form, so after the second form these fields hold only the second
        /// form's helpers.
        /// </summary>
        private Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper;
        private Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper;
        #pragma warning disable 1998
        /// <summary>
        /// Writes the whole page top to bottom; the two awaited tag-helper runs are the only
        /// asynchronous steps.
        /// </summary>
        public override async System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("<div class=\"container py-5\">\n    <div class=\"row\">\n        <div class=\"col-lg-4\">\n            <div class=\"card shadow mb-4 z-1\">\n                <div class=\"card-body text-center p-4\">\n                    <div class=\"mb-4\">\n                        <img");
            // The src attribute is assembled from two pieces: the literal "/images/users/" is
            // written as-is, then Model.ID is encoded and appended. For example, an ID of 42 gives
            // src="/images/users/42".
            BeginWriteAttribute("src", " src=\"", 294, "\"", 323, 2);
            WriteAttributeValue("", 300, "/images/users/", 300, 14, true);
            WriteAttributeValue("", 314, Model.ID, 314, 9, false);
            EndWriteAttribute();
            // Alt text comes from the localizer, so it follows the request culture.
            BeginWriteAttribute("alt", "\n                             alt=\"", 324, "\"", 385, 1);
WriteAttributeValue("", 359, T["Users.Details.Avatar"], 359, 26, false);
            EndWriteAttribute();
            WriteLiteral("\n                             class=\"rounded-circle border border-4 border-white shadow-sm img-fluid\"\n                             style=\"width: 160px; height: 160px; object-fit: cover;\">\n                    </div>\n                    <h4 class=\"mb-1\">");
                                // Write HTML-encodes NormalizedName, so markup characters in a
                                // user's name appear as text rather than tags.
                                Write(Model.NormalizedName);
            WriteLiteral("</h4>\n");
            WriteLiteral("                </div>\n            </div>\n\n");
            WriteLiteral("        </div>\n\n        <div class=\"col-lg-8\">\n            <div class=\"card shadow\">\n                <div class=\"card-header bg-white border-bottom-0 pt-4 pb-0 px-4\">\n                    <ul class=\"nav nav-underline card-header-tabs\" id=\"profileTab\" role=\"tablist\">\n                        <li class=\"nav-item\">\n                            <a class=\"nav-link active text-dark fw-bold\" id=\"overview-tab\" data-bs-toggle=\"tab\" href=\"#overview\" role=\"tab\">");
                                                                                                                                                                                                                                                                              Write(T["Users.Details.Overview"]);
            WriteLiteral("</a>\n                        </li>\n");
                             // Shows the Settings tab link only when the signed-in user's
                             // name-identifier claim equals Model.ID as a string. For example, a
                             // claim of "42" against an ID of 42 compares "42" with "42" and the
                             // tab appears. With no claim, FindFirstValue returns null, which
                             // never equals the ID string, so the link is omitted.
                             if (User.FindFirstValue("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier") == Model.ID.ToString())
                            {
            WriteLiteral("                            <li class=\"nav-item\">\n                                <a class=\"nav-link text-muted\" id=\"settings-tab\" data-bs-toggle=\"tab\" href=\"#settings\" role=\"tab\">");
                                                                                                                                                       Write(T["Users.Details.Settings"]);
            WriteLiteral("</a>\n                            </li>\n");
                            }
            WriteLiteral("                        <li class=\"nav-item\">\n                            <a class=\"nav-link text-muted\" id=\"activity-tab\" data-bs-toggle=\"tab\" href=\"#activity\" role=\"tab\">");
                                                                                                                                                       Write(T["Users.Details.ActivityLog"]);
            // The overview pane carries "show active", so it is the pane visible on load, matching
            // the active overview tab link.
            WriteLiteral("</a>\n                        </li>\n                    </ul>\n                </div>\n                <div class=\"card-body p-4\">\n                    <div class=\"tab-content\" id=\"profileTabContent\">\n\n                        <div class=\"tab-pane fade show active\" id=\"overview\" role=\"tabpanel\">\n");
            WriteLiteral("                            <h5 class=\"mb-4 text-primary fw-bold mt-5\">");
                                                                  Write(T["Users.Details.ProfileDetails"]);
            WriteLiteral("</h5>\n                            <div class=\"row g-3\">\n                                <div class=\"col-sm-4\"><h6 class=\"mb-0 text-muted\">");
                                                                                  Write(T["Users.Details.FullName"]);
            WriteLiteral("</h6></div>\n                                <div class=\"col-sm-8 text-dark fw-semibold\">\n                                    ");
                               // The same encoded name as in the card header, repeated in the
                               // details grid.
                               Write(Model.NormalizedName);
            WriteLiteral("</div>\n                                </div>\n                                <hr class=\"my-3 opacity-25\">\n                                <div class=\"row g-3\">\n                                    <div class=\"col-sm-4\"><h6 class=\"mb-0 text-muted\">");
                                                                                  Write(T["Account.Common.Email"]);
            WriteLiteral("</h6></div>\n                                    <div class=\"col-sm-8 text-dark fw-semibold\">");
                                                                       // Email and phone are encoded in the same way.
                                                                       Write(Model.EmailAddress);
            WriteLiteral("</div>\n                                </div>\n                                <hr class=\"my-3 opacity-25\">\n                                <div class=\"row g-3\">\n                                    <div class=\"col-sm-4\"><h6 class=\"mb-0 text-muted\">");
                                                                                  Write(T["Users.Details.Phone"]);
            WriteLiteral("</h6></div>\n                                    <div class=\"col-sm-8 text-dark fw-semibold\">");
                                                                       Write(Model.PhoneNumber);
            WriteLiteral("</div>\n                                </div>\n");
            // The settings pane markup and both forms are written whatever the outcome of the
            // owner check above; that check only controls the tab link. The empty alertContainer
            // div sits above the forms.
            WriteLiteral("                            </div>\n\n                            <div class=\"tab-pane fade\" id=\"settings\" role=\"tabpanel\">\n\n                                <div id=\"alertContainer\"></div>\n\n                                ");
            // Opens the scope for the details form. The lambda is the form body; it runs only when
            // the helper content is requested, which here happens through SetOutputContentAsync
            // below.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("form", Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "0ef1885cf12a633a24dbe419a30ecfd5e23201bc40c80e6a172c1ce69ffb821a12808", async() => {
                WriteLiteral("\n                                    <h5 class=\"mb-4 text-primary fw-bold\">");
                                                                  Write(T["Users.Details.EditProfile"]);
                WriteLiteral("</h5>\n                                    <div class=\"row mb-4\">\n                                        <div class=\"col-md-6\">\n                                            <label class=\"form-label text-muted small text-uppercase fw-bold\">");
                                                                                        Write(T["Common.Name"]);
                WriteLiteral("</label>\n                                            <input type=\"text\" class=\"form-control form-control-lg\" name=\"Name\"");
                // Pre-fills the Name input with the current encoded NormalizedName, so submitting
                // without edits posts the existing name back.
                BeginWriteAttribute("value", " value=\"", 6282, "\"", 6311, 1);
WriteAttributeValue("", 6290, Model.NormalizedName, 6290, 21, false);
                EndWriteAttribute();
                WriteLiteral(">\n                                        </div>\n\n                                    </div>\n");
                WriteLiteral("                                    <div class=\"d-flex justify-content-end mb-5\">\n                                        <button type=\"submit\" class=\"btn btn-primary btn-lg px-4 rounded-pill\">");
                                                                                                                           Write(T["Users.Details.SaveDetails"]);
                WriteLiteral("</button>\n                                    </div>\n                                ");
            }
            );
            // Fresh helper instances are created for each form and added to the context before it
            // runs. With method post, FormTagHelper can append an antiforgery hidden field, and
            // that field is then included by the script's form.serialize().
            __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper = CreateTagHelper<Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper = CreateTagHelper<Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper);
            // The id is a plain HTML attribute that passes to the output unchanged, which lets the
            // script select the form by "#updateDetailsForm".
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_0);
            // Method is set on the helper for its own logic and also recorded as a tag-helper
            // attribute, so the helper sees it among the element's attributes when it builds the
            // tag.
            __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper.Method = (string)__tagHelperAttribute_1.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_1);
            // Runs every attached helper against this context. If none of them replaced the
            // content, SetOutputContentAsync runs the body lambda and uses its captured markup as
            // the form content.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            // Writes the finished form element, with its start tag, body and any appended content,
            // to the page.
            Write(__tagHelperExecutionContext.Output);
            // Pops this form's scope. It must run before the next Begin so the second form gets
            // its own context instead of nesting inside the first.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\n\n                                <hr class=\"my-5 opacity-25\">\n\n                                ");
            // Opens the scope for the password form. The script below binds only
            // #updateDetailsForm, so this form's submit button performs the browser's normal POST.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("form", Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "0ef1885cf12a633a24dbe419a30ecfd5e23201bc40c80e6a172c1ce69ffb821a16459", async() => {
                WriteLiteral("\n                                    <h5 class=\"mb-4 text-primary fw-bold\">");
                                                                  Write(T["Users.Details.AccountSecurity"]);
                WriteLiteral("</h5>\n                                    <div class=\"mb-3\">\n                                        <label class=\"form-label text-muted small text-uppercase fw-bold\">");
                                                                                        Write(T["Users.Details.CurrentPassword"]);
                // CurrentPassword has no required attribute, while NewPassword and ConfirmPassword
                // do, so browser validation blocks submission only when either of the last two is
                // empty.
                WriteLiteral("</label>\n                                        <input type=\"password\" class=\"form-control form-control-lg\" name=\"CurrentPassword\">\n                                    </div>\n                                    <div class=\"row mb-4\">\n                                        <div class=\"col-md-6\">\n                                            <label class=\"form-label text-muted small text-uppercase fw-bold\">");
                                                                                        Write(T["Users.ChangePassword.NewPassword"]);
                WriteLiteral("</label>\n                                            <input type=\"password\" class=\"form-control form-control-lg\" name=\"NewPassword\" required>\n                                        </div>\n                                        <div class=\"col-md-6\">\n                                            <label class=\"form-label text-muted small text-uppercase fw-bold\">");
                                                                                        Write(T["Users.ChangePassword.ConfirmPassword"]);
                WriteLiteral("</label>\n                                            <input type=\"password\" class=\"form-control form-control-lg\" name=\"ConfirmPassword\" required>\n                                        </div>\n                                    </div>\n                                    <div class=\"d-flex justify-content-end\">\n                                        <button type=\"submit\" class=\"btn btn-warning btn-lg px-4 rounded-pill text-white\">");
                                                                                                                                    Write(T["Users.ChangePassword.Submit"]);
                WriteLiteral("</button>\n                                    </div>\n                                ");
            }
            );
            // Same helper sequence as the first form. The only difference is the id attribute,
            // which is changePasswordForm; it still uses the shared "post" method attribute.
            __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper = CreateTagHelper<Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper = CreateTagHelper<Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_2);
            __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper.Method = (string)__tagHelperAttribute_1.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_1);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // The activity pane is the third tab target, reached through the activity-tab link
            // written earlier.
            WriteLiteral("\n                            </div>\n\n                            <div class=\"tab-pane fade\" id=\"activity\" role=\"tabpanel\">\n                                <h5 class=\"mb-4 text-primary fw-bold\">");
                                                                Write(T["Users.Details.RecentActivity"]);
            // The activity entries are fixed text written as literals; nothing here reads Model or
            // T. The text is split across three WriteLiteral calls that break mid-word, but the
            // pieces are written back to back, so the output is unchanged.
            WriteLiteral("</h5>\n                                <div class=\"list-group list-group-flush\">\n                                    <a href=\"#\" class=\"list-group-item list-group-item-action d-flex gap-3 py-3\" aria-current=\"true\">\n                                        <div class=\"d-flex gap-2 w-100 justify-content-between\">\n                                            <div>\n                                                <h6 class=\"mb-0\"><i class=\"bi bi-pencil-square text-warning me-2\"></i> Updated profile biography</h6>\n                                                <p class=\"mb-0 opacity-75\">Changed bio description.</p>\n                                            </div>\n                                            <small class=\"opacity-50 text-nowrap\">Now</small>\n                                        </div>\n                                    </a>\n                                    <a href=\"#\" class=\"list-group-item list-group-item-action d-flex gap-3 py-3\">\n                                        <div class=\"d-flex gap");
            WriteLiteral("-2 w-100 justify-content-between\">\n                                            <div>\n                                                <h6 class=\"mb-0\"><i class=\"bi bi-code-slash text-primary me-2\"></i> Pushed commit to Github</h6>\n                                                <p class=\"mb-0 opacity-75\">Project: \"Dashboard UI Kit\"</p>\n                                            </div>\n                                            <small class=\"opacity-50 text-nowrap\">3d ago</small>\n                                        </div>\n                                    </a>\n                                    <a href=\"#\" class=\"list-group-item list-group-item-action d-flex gap-3 py-3\">\n                                        <div class=\"d-flex gap-2 w-100 justify-content-between\">\n                                            <div>\n                                                <h6 class=\"mb-0\"><i class=\"bi bi-image text-success me-2\"></i> Uploaded new avatar</h6>\n                                                <p cla");
            WriteLiteral(@"ss=""mb-0 opacity-75"">Changed profile picture.</p>
                                            </div>
                                            <small class=""opacity-50 text-nowrap"">1w ago</small>
                                        </div>
                                    </a>
                                </div>
                            </div>
                        </div>
                    </div>
                </div>
            </div>
        </div>
    </div>
    <script>
                        var profileText = {
                            saving: ");
                               // Json.Serialize turns each localized value into a quoted
                               // JavaScript string literal, so quotes or other special characters
                               // in a translation cannot break the script. .Value takes the plain
                               // string out of the LocalizedString.
                               Write(Json.Serialize(T["Users.Details.Saving"].Value));
            WriteLiteral(",\n                            saveDetails: ");
                                    Write(Json.Serialize(T["Users.Details.SaveDetails"].Value));
            WriteLiteral(",\n                            updated: ");
                                Write(Json.Serialize(T["Users.Details.Updated"].Value));
            WriteLiteral(",\n                            errorPrefix: ");
                                  Write(Json.Serialize(T["Users.Details.ErrorPrefix"].Value));
            WriteLiteral(",\n                            failed: ");
                               Write(Json.Serialize(T["Users.Common.UnexpectedError"].Value));
            // The submit handler cancels the normal post, disables the button and shows the saving
            // text, then POSTs the serialized form to /Users/UpdateProfile. If response.success is
            // true, the updated alert is shown. Otherwise the alert shows errorPrefix, a space and
            // response.message; for example, a message of "Name taken" shows the error prefix
            // followed by " Name taken". A transport or server failure shows the failed text
            // instead.
            WriteLiteral(@"
                        };
                        $(document).ready(function () {

               
                    // 1. Handle Details Update
                    $('#updateDetailsForm').on('submit', function (e) {
                        e.preventDefault();
                        var form = $(this);
                        var submitBtn = form.find('button[type=""submit""]');

                        submitBtn.prop('disabled', true).text(profileText.saving);

                        $.ajax({
                            url: '/Users/UpdateProfile',
                            type: 'POST',
                            data: form.serialize(),
                            success: function (response) {
                                if (response.success) {
                                    showAlert(profileText.updated, 'success');
                                } else {
                                    showAlert(profileText.errorPrefix + ' ' + response.message, 'danger');
                            ");
            // The complete callback runs after either success or error, so the button is always
            // re-enabled and its label reset to the save-details text, even when the request
            // fails.
            WriteLiteral(@"    }
                            },
                            error: function () {
                                showAlert(profileText.failed, 'danger');
                            },
                            complete: function () {
                                submitBtn.prop('disabled', false).text(profileText.saveDetails);
                            }
                        });
                    });

                    
                });
    </script>");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Injected properties are assigned by the view activator after construction; the default!
        /// initializers only satisfy nullable analysis until then. T supplies every label and
        /// script string on this page.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.Extensions.Localization.IStringLocalizer<Peach.Core.Localization.PeachText> T { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        /// <summary>
        /// Json is the serializer behind the profileText values in the script block.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Peach.Core.DatabaseContext.User> Html { get; private set; } = default!;
        /// <summary>
        /// One runner per page instance; it executes the attached helpers for each form scope in
        /// turn.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
    }
}
#pragma warning restore 1591
