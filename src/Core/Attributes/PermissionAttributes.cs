/*
 * Attributes that annotate permission enums and their members: a group name for the enum, a
 * dependency key per member, a marker named as a global lock, and a claim type and value pair for
 * an enum or member.
 */
using Peach.Core.Helpers;
using System;

namespace Peach.Core.Attributes
{
    [AttributeUsage(AttributeTargets.Enum)]
    public class PermissionEnumAttribute : Attribute
    {
        public string GroupName { get; }
        public PermissionEnumAttribute(string groupName) => GroupName = groupName;
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class PermissionDependencyAttribute : Attribute
    {
        public string DependencyKey { get; }

        /// <summary>
        /// An enum argument becomes its key through the GetDescription helper; any other object
        /// uses ToString, so a string argument is the key itself.
        /// </summary>
        public PermissionDependencyAttribute(object dependencyEnum)
        {
            if(dependencyEnum is Enum enumDep)
            {
                DependencyKey = enumDep.GetDescription();
            }
            else
            {
                DependencyKey = dependencyEnum.ToString();
            }
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class PermissionGlobalLockedAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Enum | AttributeTargets.Field)]
    public class PermissionRequireClaimAttribute : Attribute
    {
        public string Claim { get; }
        public string Value { get; }
        public PermissionRequireClaimAttribute(string claim, string value)
        {
            Claim = claim;
            Value = value;
        }
    }
}
