/*
 * Delegate type for a function that maps one float to another.
 */
using UnityEngine;

public delegate float Easer( float t );
