/*
 * Tracks whether the player has fewer than four agents and, only when that flips, sets scuttle
 * marking and the icon's enabled and always-show states; Start applies the first state.
 */
using System;
using UnityEngine;

public class CrashedEscapePod : MonoBehaviour
{

    [AutoGet] Health health;
    [AutoGet] RequiredUnitMode requiredMode;

    bool allowed;

    // Use this for initialization
    void Start()
    {
        UpdateIcon();
    }

    // Update is called once per frame
    void Update()
    {
        bool nowAllowed = PlayerController.Instance.Agents.Count < 4;

        if (nowAllowed != allowed)
        {
            allowed = nowAllowed;
            UpdateIcon();
        }
    }

    private void UpdateIcon()
    {
        health.MarkForScuttle = allowed;
        requiredMode.SetEnabledIcon(allowed);
        requiredMode.SetAlwaysShow(!allowed);
    }
}
