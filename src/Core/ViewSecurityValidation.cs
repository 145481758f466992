/*
 * Compares the numeric "AccessRight" claim, read as a Level flags value, with the levels a page
 * asks for. It either gives a "hidden" or empty string for views, or a boolean.
 */
using System;
using System.Security.Claims;

namespace Peach.Core
{
    public static class ViewSecurityValidation
    {
        /// <summary>
        /// Any one defined Level flag that is set in both a requested level and the user's rights
        /// gives access; for example, a request for A|B passes for a user who holds only B. A
        /// missing or non-numeric claim throws.
        /// </summary>
        public static string ValidateAccess(this ClaimsPrincipal user, Level[] levels)
        {
            bool accessLevel = false;
            Array arrLevels = Enum.GetValues(typeof(Level));
            Level userLevel = (Level)Convert.ToInt64(user.FindFirst("AccessRight").Value);
            foreach (Level level in arrLevels)
            {
                foreach(Level l in levels)
                {
                    if (l.HasFlag(level)
                        && userLevel.HasFlag(level)
                        )
                    {
                        accessLevel = true;
                    }
                }
            }
            if (!accessLevel)
            {
                return "hidden";
            }
            return "";
        }
        public static bool ValidateRight(this ClaimsPrincipal user, Level[] levels)
        {
            Level userLevel = (Level)Convert.ToInt64(user.FindFirst("AccessRight").Value);
            foreach (Level level in levels)
            {
                // Every requested level must be fully contained in the user's rights; a user who
                // holds only A fails a request for A|B.
                if ((userLevel & level) != level)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
