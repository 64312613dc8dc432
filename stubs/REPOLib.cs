// Stand-in for REPOLib, the library that registers content with the game: it keeps the valuables
// it is given, for the host to spawn. It is not REPOLib.
using System.Collections.Generic;
using UnityEngine;

namespace REPOLib.Modules
{
    public static class Valuables
    {
        /// <summary>The valuable prefabs registered so far, in order.</summary>
        public static readonly List<GameObject> RegisteredValuables = new List<GameObject>();
        public static void RegisterValuable(GameObject prefab) => RegisteredValuables.Add(prefab);
    }
}
