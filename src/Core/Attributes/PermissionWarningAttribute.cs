/*
 * An attribute that holds one warning message and may be placed at most once on any field, such as
 * an enum member.
 */
using System;

namespace Peach.Core.Attributes;

[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
public class PermissionWarningAttribute : Attribute
{
    public string Message { get; }

    public PermissionWarningAttribute(string message)
    {
        Message = message;
    }
}
