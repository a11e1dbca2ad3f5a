using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Adds <c>Concat</c>, <c>ForEach</c> and <c>ToArrayList</c> methods to an enumeration.
/// </summary>
public static class IEnumerableExtensions
{
    /// <summary>
    /// Appends a value to the end of a sequence.
    /// </summary>
    /// <typeparam name="T">The type of elements of <paramref name="source"/>.</typeparam>
    /// <param name="source">A sequence of values.</param>
    /// <param name="element">The value to append to <paramref name="source"/>.</param>
    /// <returns>A sequence that ends with <paramref name="element"/>.</returns>
    public static IEnumerable<T> Concat<T>(this IEnumerable<T> source, T element)
    {
        // This method is not an iterator, so a null source throws here, immediately, rather than
        // on first enumeration.
        if (source == null) throw new ArgumentNullException(nameof(source));
        // The result is deferred. Neither source nor element is read until the result is
        // enumerated.
        return Enumerable.Concat(source, new[] { element });
    }

    /// <summary>
    /// Takes a source sequence and an action to be performed on each item.
    /// This is like the projection done by the Select operator but no value is returned.
    /// It's a good method to use to perform an action on each item within a collection,
    /// such as calling a method on each item in a collection.
    /// </summary>
    /// <typeparam name="T">The type of elements of <paramref name="source"/>.</typeparam>
    /// <param name="source">A sequence of values to process.</param>
    /// <param name="action">An action to be called on each element.</param>
    public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
    {
        if (source == null) throw new ArgumentNullException(nameof(source));
        // Runs at once and enumerates the whole source. Nothing is deferred.
        foreach (var item in source)
            action(item);
    }

    /// <summary>
    /// Creates an <see cref="ArrayList"/> from an <see cref="IEnumerable"/>.
    /// </summary>
    /// <param name="source">An <see cref="IEnumerable"/> to create
    /// an <see cref="ArrayList"/> from.</param>
    /// <returns>Returns an <see cref="ArrayList"/> that contains
    /// copies of the <paramref name="source"/> elements.</returns>
    public static ArrayList ToArrayList(this IEnumerable source)
    {
        // Accepts any non-generic IEnumerable. Value-type items are boxed as they are added.
        if (source == null) throw new ArgumentNullException(nameof(source));

        ArrayList arrayList = new ArrayList();
        foreach (var item in source)
            arrayList.Add(item);

        return arrayList;
    }

    /// <summary>
    /// Creates an <see cref="ArrayList"/> from a typed sequence.
    /// </summary>
    public static ArrayList ToArrayList<T>(this IEnumerable<T> source)
    {
        return ToArrayList((IEnumerable)source);
    }
}
