/*
 * Extension IsEmpty: true when Count is zero; a null collection throws.
 */
using System.Collections.Generic;

namespace WillowMedia.Common.Collections;

public static class CollectionExtensions
{
    public static bool IsEmpty<T>(this ICollection<T> collection)
    {
        return collection.Count == 0;
    }
}
