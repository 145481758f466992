using System;

namespace Peach.Core.Attributes
{
    /// <summary>
    /// Marks an action or controller with a user-friendly name that should be used
    /// in the sibling navigation breadcrumb.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class BreadcrumbAttribute : Attribute
    {
        public string Title { get; }

        /// <summary>
        /// The title is stored as given, and a null or empty title is not rejected.
        /// </summary>
        public BreadcrumbAttribute(string title)
        {
            Title = title;
        }
    }
}
