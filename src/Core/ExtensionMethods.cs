/*
 * Extension helpers for hashing strings, reading and updating the signed-in user's claims, and
 * building HttpResponseMessage objects. AddUpdateClaim changes the current ClaimsIdentity and then
 * signs in again with the cookie scheme, so the changed claim is kept for later requests.
 * GetClaimValue reads a claim back by its type from any principal. The CreateResponse overloads
 * never read the request they extend; they only build a response with a status code and,
 * optionally, JSON content.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Security.Principal;
using System.Text;

namespace Peach.Core
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Returns the MD5 digest of the input's UTF-8 bytes as lowercase hex: 16 bytes become 32
        /// characters, because "x2" writes each byte as two digits (byte 10 becomes "0a").
        /// </summary>
        public static string Md5(this string input)
        {
            // Use input string to calculate MD5 hash
            var sb = new StringBuilder();
            System.Security.Cryptography.MD5CryptoServiceProvider md5 = new
            System.Security.Cryptography.MD5CryptoServiceProvider();
            byte[] hash = md5.ComputeHash(new
            System.Text.UTF8Encoding().GetBytes(input));
            for (int i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString("x2"));
            }
            return sb.ToString();
        }
        public static async Task AddUpdateClaim(this HttpContext context, string key, string value)
        {
            var identity = context.User.Identity as ClaimsIdentity;
            // When the identity is not a ClaimsIdentity, nothing is changed and no sign-in
            // happens.
            if (identity == null)
                return;
            // check for existing claim and remove it
            var existingClaim = identity.FindFirst(key);
            // FindFirst returns only the first matching claim, so if several claims share this
            // type, the others stay beside the new one.
            if (existingClaim != null)
                identity.RemoveClaim(existingClaim);
            // add new claim
            identity.AddClaim(new Claim(key, value));
            var authenticationProperties = new AuthenticationProperties
            {
                IsPersistent = true
            };

            // Signing in again writes a new persistent cookie that carries the updated identity;
            // without this step the change would only last for the current request.
            await context.SignInAsync(CookieAuthenticationDefaults.AuthenticationScheme,
                                    new ClaimsPrincipal(identity), authenticationProperties);
        }
        public static string GetClaimValue(this IPrincipal currentPrincipal, string key)
        {
            var identity = currentPrincipal.Identity as ClaimsIdentity;
            if (identity == null)
                return null;

            // Matches the claim type exactly and returns the value of the first match, or null
            // when there is none.
            var claim = identity.Claims.FirstOrDefault(c => c.Type == key);
            return claim?.Value;
        }
        public static HttpResponseMessage CreateResponse(this HttpRequest requestMessage, HttpStatusCode statusCode)
        {
            var response = new HttpResponseMessage
            {
                StatusCode = statusCode
            };
            return response;
        }
        /// <summary>
        /// Content is the Newtonsoft JSON text of the content argument.
        /// </summary>
        public static HttpResponseMessage CreateResponse<T>(this HttpRequest requestMessage, HttpStatusCode statusCode, T content)
        {
            var response = new HttpResponseMessage
            {
                StatusCode = statusCode,
                Content = new StringContent(JsonConvert.SerializeObject(content))
            };
            return response;
        }
    }
}
