/*
 * Holds one generator cell's column c, row r, per-key probabilities and sector IDs. The
 * constructor copies both collections, so later edits to the caller's dictionary or list do not
 * change this snapshot.
 */
using System.Collections.Generic;

namespace Assets.scripts.Match3Editor.InGameEditor4
{
    public class SingleGeneratorSettings
    {
        public int c;
        public int r;
        public Dictionary<string, float> probs;
        public List<int> sectors;
        public SingleGeneratorSettings(int c, int r, Dictionary<string, float> probs, List<int> sectors)
        {
            this.c = c;
            this.r = r;
            this.probs = new Dictionary<string, float>(probs);
            this.sectors = new List<int>(sectors);
        }
    }
}
