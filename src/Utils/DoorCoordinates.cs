/*
 * A span along Z, from start to end position, tied to one bus door.
 */
using System;
using Bus.Doors;

namespace Utils
{
    [Serializable]
    public struct DoorCoordinates
    {
        public float StartZPosition;
        public float EndZPosition;
        public BusDoor Door;
    }
}
