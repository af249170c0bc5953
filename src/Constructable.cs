/*
 * Carries the build action for a constructable object, hidden from the inspector.
 */
using System;
using UnityEngine;

public class Constructable : MonoBehaviour
{
    [HideInInspector]
    public ActionData.Action build_action;
}
