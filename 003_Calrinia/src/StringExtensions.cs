/*
 * Adds a substring test with a chosen StringComparison; a null source gives false.
 */
using System;
using UnityEngine;

public static class StringExtensions
{
    public static bool Contains(this string source, string toCheck, StringComparison comp)
    {
        return source?.IndexOf(toCheck, comp) >= 0;
    }
}
