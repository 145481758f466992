/*
 * Handles strong sign-in methods through ASP.NET Core Identity's user and sign-in managers. An
 * authenticator app is enrolled by showing a shared key and then verifying one code from it. That
 * turns two-factor on and hands out ten recovery codes through TempData for a single display. The
 * two-factor and recovery-code sign-ins continue a password or external sign-in that asked for a
 * second factor. Passkeys are a two-step WebAuthn exchange: an options call, then a post of the
 * browser's credential JSON. Every successful sign-in here ends in the shared SignedIn helper, and
 * every change to credentials refreshes the sign-in cookie.
 */
using System.Buffers.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Peach.Core.Localization;
using Peach.Core.Models.Auth;

namespace Peach.Core.Controllers
{
    /// <summary>
    /// Strong credentials: the security setup page an enforced user is confined to, the authenticator
    /// app with its recovery codes and two-factor sign-in, and passkeys.
    /// </summary>
    public partial class AccountController
    {
        [HttpGet]
        [Authorize]
        public async Task<IActionResult> SecuritySetup()
        {
            // The list sent to the view encodes credential ids as base64url, and PasskeyRemove
            // decodes that same form back to bytes.
            var user = (await _userManager.GetUserAsync(User))!;
            return View(new PasskeysViewModel
            {
                TwoFactorEnabled = user.TwoFactorEnabled,
                Passkeys = (await _userManager.GetPasskeysAsync(user)).Select(p => new PasskeyListItem
                {
                    CredentialId = Base64Url.EncodeToString(p.CredentialId),
                    Name = p.Name,
                    CreatedAt = p.CreatedAt.UtcDateTime,
                    IsBackedUp = p.IsBackedUp,
                }).ToList(),
            });
        }

        /// <summary>The shared key to enter in an authenticator app, made on first visit.</summary>
        [HttpGet]
        [Authorize]
        public async Task<IActionResult> EnableAuthenticator()
        {
            var user = (await _userManager.GetUserAsync(User))!;
            var key = await _userManager.GetAuthenticatorKeyAsync(user);
            // A key is created only when none exists. Revisiting the page, including the retry
            // after a bad code, therefore shows the same key and does not invalidate an app
            // already set up.
            if (string.IsNullOrEmpty(key))
            {
                await _userManager.ResetAuthenticatorKeyAsync(user);
                key = await _userManager.GetAuthenticatorKeyAsync(user);
            }
            ViewBag.SharedKey = key;
            // This is the otpauth URI the view can render for scanning. The e-mail is escaped
            // because it forms part of the label path.
            ViewBag.AuthenticatorUri = $"otpauth://totp/Peach:{Uri.EscapeDataString(user.Email!)}?secret={key}&issuer=Peach&digits=6";
            return View();
        }

        /// <summary>Turns two-factor sign-in on once a code from the app checks out, and gives recovery codes.</summary>
        [HttpPost]
        [Authorize]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> EnableAuthenticator(string code)
        {
            var user = (await _userManager.GetUserAsync(User))!;
            // Spaces and hyphens are stripped so that grouped input such as "123 456" still
            // verifies. A null code becomes empty and simply fails.
            var valid = await _userManager.VerifyTwoFactorTokenAsync(user, _userManager.Options.Tokens.AuthenticatorTokenProvider,
                (code ?? "").Replace(" ", "").Replace("-", ""));
            if (!valid)
            {
                ModelState.AddModelError("code", this.PeachText()["Account.Authenticator.InvalidCode"]);
                // Reuses the GET action to rebuild the key and URI while keeping the model error
                // just added.
                return await EnableAuthenticator();
            }
            await _userManager.SetTwoFactorEnabledAsync(user, true);
            // Ten new recovery codes are joined with spaces into TempData, which survives the
            // redirect. ShowRecoveryCodes splits them on the same space.
            TempData["RecoveryCodes"] = string.Join(" ", (await _userManager.GenerateNewTwoFactorRecoveryCodesAsync(user, 10))!);
            // A fresh principal no longer carries the enrolment claim.
            await _signInManager.RefreshSignInAsync(user);
            return RedirectToAction(nameof(ShowRecoveryCodes));
        }

        [HttpGet]
        [Authorize]
        public IActionResult ShowRecoveryCodes()
        {
            // TempData is consumed on read, so reloading the page finds no codes and falls back to
            // the setup page.
            if (TempData["RecoveryCodes"] is not string codes) return RedirectToAction(nameof(SecuritySetup));
            return View(codes.Split(' '));
        }

        [HttpGet]
        [AllowAnonymous]
        public IActionResult LoginWith2fa(string? returnUrl = null)
        {
            ViewBag.ReturnUrl = returnUrl;
            return View();
        }

        [HttpPost]
        [AllowAnonymous]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> LoginWith2fa(string code, string? returnUrl = null)
        {
            // This user comes from the pending two-factor state that a password or external
            // sign-in left behind. Without that state there is nothing to continue, so the flow
            // starts over at Login.
            var user = await _signInManager.GetTwoFactorAuthenticationUserAsync();
            if (user == null) return RedirectToAction(nameof(Login));
            // The two false arguments make the cookie session-only and skip remembering this
            // browser for later two-factor prompts.
            var result = await _signInManager.TwoFactorAuthenticatorSignInAsync((code ?? "").Replace(" ", "").Replace("-", ""), false, false);
            if (result.Succeeded) return SignedIn(user, returnUrl);
            ModelState.AddModelError("code", this.PeachText()["Account.Authenticator.InvalidCode"]);
            ViewBag.ReturnUrl = returnUrl;
            return View();
        }

        [HttpGet]
        [AllowAnonymous]
        public IActionResult LoginWithRecoveryCode(string? returnUrl = null) => View(new LoginWithRecoveryCodeViewModel { ReturnUrl = returnUrl });

        [HttpPost]
        [AllowAnonymous]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> LoginWithRecoveryCode(LoginWithRecoveryCodeViewModel model)
        {
            var user = await _signInManager.GetTwoFactorAuthenticationUserAsync();
            if (user == null) return RedirectToAction(nameof(Login));
            if (!ModelState.IsValid) return View(model);
            // Spaces are removed before checking, and Identity accepts each recovery code only
            // once.
            var result = await _signInManager.TwoFactorRecoveryCodeSignInAsync(model.RecoveryCode.Replace(" ", ""));
            if (result.Succeeded) return SignedIn(user, model.ReturnUrl);
            ModelState.AddModelError(nameof(model.RecoveryCode), this.PeachText()["Account.RecoveryCode.Invalid"]);
            return View(model);
        }

        /// <summary>WebAuthn options for making a passkey of the signed-in user.</summary>
        [HttpPost]
        [Authorize]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> PasskeyCreationOptions()
        {
            var user = (await _userManager.GetUserAsync(User))!;
            // The user's id and user name identify the passkey owner to the authenticator.
            var options = await _signInManager.MakePasskeyCreationOptionsAsync(new PasskeyUserEntity { Id = user.Id, Name = user.UserName!, DisplayName = user.UserName! });
            return Content(options, "application/json");
        }

        [HttpPost]
        [Authorize]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> PasskeyRegister([FromBody] PasskeyRegisterRequest request)
        {
            if (!ModelState.IsValid) return Json(PasskeyResult.Fail(this.PeachText()["Account.Passkey.Failed"]));
            // Verifies the credential the browser made from the options that
            // PasskeyCreationOptions issued, so that call must come first.
            var attestation = await _signInManager.PerformPasskeyAttestationAsync(request.CredentialJson);
            if (!attestation.Succeeded) return Json(PasskeyResult.Fail(attestation.Failure.Message));
            var user = (await _userManager.GetUserAsync(User))!;
            attestation.Passkey.Name = request.Name;
            await _userManager.AddOrUpdatePasskeyAsync(user, attestation.Passkey);
            // Refreshes the cookie so the principal reflects the new credential.
            await _signInManager.RefreshSignInAsync(user);
            return Json(PasskeyResult.Ok(Url.Action(nameof(SecuritySetup))));
        }

        [HttpPost]
        [Authorize]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> PasskeyRemove(string credentialId)
        {
            var user = (await _userManager.GetUserAsync(User))!;
            // Turns the base64url id from the list back into the raw credential bytes.
            await _userManager.RemovePasskeyAsync(user, Base64Url.DecodeFromChars(credentialId));
            await _signInManager.RefreshSignInAsync(user);
            return RedirectToAction(nameof(SecuritySetup));
        }

        /// <summary>WebAuthn options for signing in with any passkey of this site.</summary>
        [HttpPost]
        [AllowAnonymous]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> PasskeyRequestOptions() => Content(await _signInManager.MakePasskeyRequestOptionsAsync(null), "application/json");

        [HttpPost]
        [AllowAnonymous]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> PasskeyLogin([FromBody] PasskeyLoginRequest request)
        {
            // An invalid body is treated as a failed sign-in without checking the credential.
            var result = ModelState.IsValid ? await _signInManager.PasskeySignInAsync(request.CredentialJson) : Microsoft.AspNetCore.Identity.SignInResult.Failed;
            if (!result.Succeeded) return Json(PasskeyResult.Fail(this.PeachText()["Account.Passkey.Failed"]));
            // The credential's id is read from the same JSON only after the sign-in has succeeded.
            // It is then used to find the owning user for logging and the redirect.
            var id = JsonDocument.Parse(request.CredentialJson).RootElement.GetProperty("id").GetString()!;
            var user = (await _userManager.FindByPasskeyIdAsync(Base64Url.DecodeFromChars(id)))!;
            var signedIn = SignedIn(user, request.ReturnUrl);
            // SignedIn returns a RedirectResult only for a local returnUrl. Any other result is
            // replaced by the home page URL, since the script needs a plain address.
            return Json(PasskeyResult.Ok(signedIn is RedirectResult redirect ? redirect.Url : Url.Action("Index", "Home")));
        }
    }
}
