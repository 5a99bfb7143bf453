/*
 * Converts lists to and from JSON arrays: ToJson stores each element's ToString text, and the
 * FromJson overloads clear the list and refill it as ints or strings.
 */
using System.Collections.Generic;
using Assets.modules.utils.Json;

public static class ListJsonExtensions
{
    public static JSONArray ToJson<T>(this List<T> list)
    {
        var jsonArr = new JSONArray();
		
        for (var index = 0; index < list.Count; index++)
        {
            jsonArr.Add(list[index].ToString());
        }

        return jsonArr;
    }

    public static void FromJson(this List<int> list, JSONArray json)
    {
        // Clearing first makes the list mirror the array exactly; an empty array leaves it empty.
        list.Clear();
        
        for (var index = 0; index < json.Count; index++)
        {
            list.Add(json[index].AsInt);
        }
    }
    
    public static void FromJson(this List<string> list, JSONArray json)
    {
        list.Clear();
        
        for (var index = 0; index < json.Count; index++)
        {
            list.Add(json[index].Value);
        }
    }
}
