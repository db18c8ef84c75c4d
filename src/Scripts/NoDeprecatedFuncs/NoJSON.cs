/*
 * Adds extension methods that route JSON encoding and decoding through NoFileJSON.
 */
using System.Collections;
using System.Collections.Generic;

// MiniJSON-ey wrappers
public static class NoJSONExtensions
{
    // C# Dictionary, ArrayList, and Hashtable
    public static string toJson(this Hashtable obj)
    {
        return NoFileJSON.JSONEncode(obj);
    }
    
    public static string toJson(this Dictionary<string, string> obj)
    {
        return NoFileJSON.JSONEncode(obj);
    }
    
    public static ArrayList arrayListFromJson(this string json)
    {
        // The `as` cast yields null whenever the decoded value is not an ArrayList, for example
        // when the JSON is an object.
        return NoFileJSON.JSONDecode(json) as ArrayList;
    }
    
    public static Hashtable hashtableFromJson(this string json)
    {
        return NoFileJSON.JSONDecode(json) as Hashtable;
    }    
}
