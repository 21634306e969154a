/*
 * Keeps a full list and a filtered subset of it, and hands out one page of the subset at a time.
 * SetSource and Apply both reset to the first page, and Page clamps a stale index first.
 */
using System.Linq;

namespace SalesGUARD.Views;

public sealed class Pager<T>
{
    public int PageSize { get; set; } = 50;
    public int PageIndex { get; private set; }
    public int FilteredCount => _filtered.Count;
    /// <summary>
    /// Never below 1, so an empty list still reports page 1 of 1; 120 items at 50 per page give 3
    /// pages.
    /// </summary>
    public int PageCount => Math.Max(1, (int)Math.Ceiling(_filtered.Count / (double)PageSize));

    private List<T> _all = new();
    private List<T> _filtered = new();

    public void SetSource(IEnumerable<T>? items) { _all = items?.ToList() ?? new(); _filtered = _all; PageIndex = 0; }
    public void Apply(Func<T, bool>? predicate) { _filtered = predicate == null ? _all : _all.Where(predicate).ToList(); PageIndex = 0; }
    public List<T> Page()
    {
        if (PageIndex >= PageCount) PageIndex = PageCount - 1;
        if (PageIndex < 0) PageIndex = 0;
        return _filtered.Skip(PageIndex * PageSize).Take(PageSize).ToList();
    }
    public bool HasPrev => PageIndex > 0;
    public bool HasNext => PageIndex < PageCount - 1;
    public void Prev() { if (HasPrev) PageIndex--; }
    public void Next() { if (HasNext) PageIndex++; }
    public void First() => PageIndex = 0;
    public string Summary(string noun, string nounPlural)
        => _filtered.Count == 0 ? $"Aucun {noun}"
           : $"{_filtered.Count} {(_filtered.Count > 1 ? nounPlural : noun)} · page {PageIndex + 1} sur {PageCount}";
}
