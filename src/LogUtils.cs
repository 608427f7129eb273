/*
 * Extension methods turn dictionaries, lists, queues and hashtables into one-line strings for
 * logging. The generic dictionary goes through the JsonFx serializer, while the other three build
 * a brace-wrapped string by hand with a StringBuilder. The list, queue and hashtable versions
 * check for null first, while the dictionary version reports only when serialization throws. Each
 * failure is reported twice through fxLog.Error, once with a tag and message and once as an
 * Exception, and then an empty string is returned instead of throwing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using Pathfinding.Serialization.JsonFx;

public static class LogUtils 
{
    /// <summary>
    /// Null is not checked first. The catch tells a null dict apart from a type the serializer
    /// rejects, and in both cases the caller gets an empty string.
    /// </summary>
    public static string ToPrettyString<TKey, TValue>(this IDictionary<TKey, TValue> dict)
    {
        try
        {            
            return JsonWriter.Serialize(dict);
        }
        catch (Exception)
        {
            if(dict == null)
            {
                fxLog.Error("LogUtils -> ToPrettyString", "Serialize error: dict is null");
                fxLog.Error(new Exception("Serialize error: dict is null"));
            }
            else
            {
                fxLog.Error("LogUtils -> ToPrettyString", "Serialize error: " + dict.GetType());
                fxLog.Error(new Exception("Serialize error: " + dict.GetType()));
            }
            return string.Empty;
        }
    }

    public static string ToPrettyString<T>(this List<T> list)
    {
        if(list == null)
        {
            fxLog.Error("LogUtils -> ToPrettyString<T>", "Serialize error: list is null");
            fxLog.Error(new Exception("Serialize error: list is null"));
            return string.Empty;
        }

        StringBuilder builder = new StringBuilder();
        builder.Append("{");
        foreach (T item in list)
        {
            // Each item is formatted with its ToString and padded with spaces, so a list holding 1
            // and 2 gives "{ 1  2 }" and an empty list gives "{}".
            builder.Append(string.Format(" {0} ", item));
        }
        builder.Append("}");
        return builder.ToString();
    }

    public static string ToPrettyString<T>(this Queue<T> list)
    {
        if (list == null)
        {
            fxLog.Error("LogUtils -> ToPrettyString<T>", "Serialize error: queue is null");
            fxLog.Error(new Exception("Serialize error: queue is null"));
            return string.Empty;
        }

        StringBuilder builder = new StringBuilder();
        builder.Append("{");
        foreach (T item in list)
        {
            // Enumerating walks the queue from front to back without dequeuing, so the queue is
            // left unchanged.
            builder.Append(string.Format(" {0} ", item));
        }
        builder.Append("}");
        return builder.ToString();
    }

    public static string ToPrettyString(this Hashtable table)
    {
        if (table == null)
        {
            fxLog.Error("LogUtils -> ToPrettyString", "Serialize error: table is null");
            fxLog.Error(new Exception("Serialize error: table is null"));
            return string.Empty;
        }

        StringBuilder builder = new StringBuilder();
        builder.Append("{");
        foreach (DictionaryEntry item in table)
        {
            // Entries come out in the hashtable's enumeration order, which need not match
            // insertion order, and each pair is written as " key=value ".
            builder.Append(string.Format(" {0}={1} ", item.Key, item.Value));
        }
        builder.Append("}");
        return builder.ToString();
    }
}
