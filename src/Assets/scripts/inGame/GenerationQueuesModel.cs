/*
 * Holds an array of string lists, one list per queue, and converts it to and from a JSON array of
 * arrays. Clone copies each list, so edits to the clone don't reach the source. Equals and
 * GetHashCode compare by content, so a clone matches its source. A null views array comes from
 * non-array JSON and is written back as an empty JSON array.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.modules.utils.Json;
using Assets.Scripts.Utils.MVVMUtils;

namespace Assets.scripts.inGame
{
    public class GenerationQueuesModel : BaseModel
    {
        public List<string>[] views;

        public GenerationQueuesModel() { }

        public GenerationQueuesModel(JSONNode json)
        {
            var jsonArray = json as JSONArray;
            // Input that is not an array leaves views null rather than empty.
            if (jsonArray == null)
                return;

            views = new List<string>[jsonArray.Count];
            for (int i = 0; i < jsonArray.Count; i++)
            {
                views[i] = new List<string>();

                // Entry i of views holds the ToString text of the children of the i-th inner
                // array, in order.
                foreach (JSONNode v in jsonArray[i].Childs)
                    views[i].Add(v.ToString());
            }
        }

        public JSONNode ToJson()
        {
            JSONArray json = new JSONArray();

            // A null views array and a zero-length one both produce an empty array.
            if (views == null)
                return json;

            for (int i = 0; i < views.Length; i++)
            {
                JSONArray row = new JSONArray();
                foreach (string v in views[i])
                    row.Add(v);

                json.Add(row);
            }

            return json;
        }

        public override object Clone()
        {
            GenerationQueuesModel clone = (GenerationQueuesModel) base.Clone();
            if (views == null)
                return clone;

            clone.views = new List<string>[views.Length];
            for (int i = 0; i < views.Length; i++)
            {
                // Each queue gets a new list. The strings themselves are shared, since strings are
                // immutable and need no copy.
                clone.views[i] = new List<string>(views[i]);
            }

            return clone;
        }

        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
                return false;

            GenerationQueuesModel o = (GenerationQueuesModel) obj;
            // This compares the contents of the queues, so a clone equals its source.
            return ViewsEqual(views, o.views);
        }

        public override int GetHashCode()
        {
            // Overflow wraps instead of throwing. Each string folds in as hash*31+h, so queue
            // ["a","b"] gives (base*31+h(a))*31+h(b). Null queues are skipped and queue boundaries
            // are not mixed in, so models with equal content hash alike.
            unchecked
            {
                int hash = base.GetHashCode();
                if (views != null)
                {
                    foreach (List<string> queue in views)
                    {
                        if (queue == null)
                            continue;
                        foreach (string v in queue)
                            hash = hash * 31 + (v == null ? 0 : v.GetHashCode());
                    }
                }
                return hash;
            }
        }

        private static bool ViewsEqual(List<string>[] a, List<string>[] b)
        {
            // Two null arrays are equal, but one null and one non-null are not. The same rule
            // applies to each slot below.
            if (a == null || b == null)
                return a == b;
            if (a.Length != b.Length)
                return false;
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] == null || b[i] == null)
                {
                    if (a[i] != b[i])
                        return false;
                }
                else if (!a[i].SequenceEqual(b[i]))
                    return false;
            }
            return true;
        }
    }
}
