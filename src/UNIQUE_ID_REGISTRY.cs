/*
 * A static map from string ids to integer values, shared by all callers.
 */
using System.Collections.Generic;

public static class UNIQUE_ID_REGISTRY
{
    private static Dictionary<string, int> Mapping = new Dictionary<string, int>();

    public static void Deregister(string id)
    {
        Mapping.Remove(id);
    }

    public static int GetInstanceId(string id)
    {
        // Indexing throws KeyNotFoundException for an unregistered id, so callers check HasId
        // first.
        return Mapping[id];
    }

    public static bool HasId(string id)
    {
        if (id == null) return false;
        return Mapping.ContainsKey(id);
    }

    public static void Register(string id, int value)
    {
        // A repeated id keeps its first value until Deregister removes it.
        if (!Mapping.ContainsKey(id))
        {
            Mapping.Add(id, value);
        }
    }
}
