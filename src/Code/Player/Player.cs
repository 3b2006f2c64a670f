/*
 * Holds a static Player reference that is exposed through a read-only Instance property.
 */
using UnityEngine;

namespace Code.Player
{
    public class Player
    {
        private static Player _instance;
        
        public static Player Instance => _instance;
    }
}
