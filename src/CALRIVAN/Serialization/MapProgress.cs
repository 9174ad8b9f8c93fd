/*
 * Serializable record pairing a level identifier with a free-form state string, both set through
 * the constructor.
 */
using System;

namespace CALRIVAN.Serialization
{
    [Serializable]
    public class MapProgress
    {
        public string levelId;
        public string state;

        public MapProgress(string id, string state)
        {
            levelId = id;
            this.state = state;
        }
    }
}
