using Microsoft.AspNetCore.Mvc.Rendering;

namespace Peach.Entity.Framework.Core.Handlers;

/// <summary>Reads rows of T for screens, e.g. as the options of a select list.</summary>
public class DataHandler<T>
{
    private readonly Func<IEnumerable<T>> _rows;

    public DataHandler(Func<IEnumerable<T>> rows) => _rows = rows;

    /// <summary>One option per row: the row's ID as value, the named field (any case) as text, sorted by text.</summary>
    public List<SelectListItem> SelectListItem(string field)
    {
        var text = typeof(T).GetProperties().First(p => string.Equals(p.Name, field, StringComparison.OrdinalIgnoreCase));
        var id = typeof(T).GetProperty("ID")!;
        return _rows()
            .Select(r => new SelectListItem(Convert.ToString(text.GetValue(r)), Convert.ToString(id.GetValue(r))))
            .OrderBy(i => i.Text)
            .ToList();
    }
}
