/*
 * Plain value pairing a Unity world position with a rotation.
 */
using UnityEngine;

public struct Position
{
    public Vector3 position;
    public Quaternion rotation;   
}
