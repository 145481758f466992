namespace Peach.Core.Models.Navigation
{
    /// <summary>One entry of the main menu.</summary>
    public class MenuItem
    {
        public string Title { get; set; }
        public string? Url { get; set; }
        /// <summary>A FontAwesome class, e.g. "fa-building".</summary>
        public string? Icon { get; set; }
        /// <summary>Lower comes first.</summary>
        public int Order { get; set; }
    }
}
