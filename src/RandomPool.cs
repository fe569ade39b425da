/*
 * Weighted random picker that bans each chosen element for a number of following draws. The active
 * and inactive views are lazy LINQ queries over one list, so they re-filter by RemainingBan on
 * every GetNext.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class RandomPool<T>
{
    private readonly List<RandomPoolElement<T>> _elements;
    private readonly IEnumerable<RandomPoolElement<T>> _activeElements;
    private readonly IEnumerable<RandomPoolElement<T>> _inactiveElements;
    private readonly Random _random = new Random();
    public RandomPool(IEnumerable<RandomPoolElement<T>> elements)
    {
        _elements = elements.ToList();
        _activeElements = _elements.Where(e => e.RemainingBan == 0);
        _inactiveElements = _elements.Where(e => e.RemainingBan > 0);
    }

    /// <summary>
    /// For example, active weights 1 and 3 give a sum of 4; probe 0 picks the first element and
    /// probes 1 to 3 pick the second. Bans of the other banned elements then drop by one, and the
    /// pick's ban resets to MaximumBan.
    /// </summary>
    public T GetNext()
    {
        var weightSum = _activeElements.Sum(e => e.Weight);
        var probe = _random.Next(0, weightSum);
        var currentSum = 0;
        RandomPoolElement<T> element = null;
        foreach (var e in _activeElements)
        {
            currentSum += e.Weight;
            if (probe < currentSum)
            {
                element = e;
                break;
            }
        }
        foreach (var e in _inactiveElements)
        {
            e.RemainingBan--;
        }
        element.RemainingBan = element.MaximumBan;
        return element.Value;
    }
}

public class RandomPoolElement<T>
{
    public T Value { get; set; }
    public int Weight { get; set; }
    public int MaximumBan { get; set; }
    public int RemainingBan { get; set; }
}
