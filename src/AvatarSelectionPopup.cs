/*
 * Declares a Unity MonoBehaviour whose Start and Update hooks are empty.
 */
using TorveLix.Perudo.Commons;
using UnityEngine;
using UnityEngine.UI;

public class AvatarSelectionPopup : MonoBehaviour
{
    void Start()
    {

    }

    void Update()
    {

    }
}
