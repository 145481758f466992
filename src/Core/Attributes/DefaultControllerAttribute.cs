using System;

namespace Peach.Core.Attributes
{
    /// <summary>
    /// Used to mark a controller as the default for a section.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DefaultControllerAttribute : Attribute
    {
    }
}
