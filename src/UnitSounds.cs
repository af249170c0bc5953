/*
 * Plays FMOD events for a unit from the named sound set, substituting the current biome's ground
 * material. PlaySound does nothing without a sound set or when the unit stands outside revealed
 * fog of war. The key "step" builds a footstep path. Any other key must exist in the set's effects
 * and is rate-limited per key when it has a cooldown. Paths come from an explicit path, or from
 * effect_base joined with an alias or the key.
 */
using FMOD.Studio;
using FMODUnity;
using System.Collections.Generic;
using UnityEngine;

public class UnitSounds : MonoBehaviour
{
    public string soundSetName;
    private SoundSets.SoundSet soundSet;
    private string groundMaterial = "sand"; // default to sand because, in my humblest opinion, they're the best audible ground material.
    private Dictionary<string, float> cooldowns = new Dictionary<string, float>();

    void Awake()
    {
        // With an empty set name the sound set stays null, and PlaySound then does nothing.
        if (soundSetName.Length > 0)
        {
            soundSet = Game.SoundSets.Sets[soundSetName];
            if (soundSet == null)
            {
                Debug.Log(string.Format("Missing sound set [{0}]", soundSetName));
            }
        }

        BiomeData.Biome biome = Game.Instance.currentPlanetBiomeData;
        // The biome's ground replaces the sand default and fills every {ground} placeholder in
        // built paths.
        if (biome.ground != null)
        {
            groundMaterial = biome.ground;
        }
    }

    void Start()
    {
        
    }

    public void PlaySound(string key)
    {
        if (soundSet != null)
        {
            if (!MapController.Instance.FoWGrid.IsRevealedAtPosition(gameObject.transform.position))
            {
                // no need to bother
                return;
            }

            if (key == "step")
            {
                FMODUnity.RuntimeManager.PlayOneShot(GetStepPath(), transform.position);
            }
            else
            {
                if(GetEffect(key, out SoundSets.SoundEffect effect))
                {
                    bool on_cooldown = false;
                    
                    // check cooldowns
                    if (effect != null && effect.cooldown_max > 0 && cooldowns.ContainsKey(key) && cooldowns[key] > Time.time)
                    {
                        on_cooldown = true;
                    }

                    if (!on_cooldown)
                    {
                        FMODUnity.RuntimeManager.PlayOneShotAttached(GetPath(key, effect), gameObject);
                        if (effect != null && effect.cooldown_max > 0)
                        {
                            cooldowns[key] = Time.time + Random.Range(effect.cooldown_min, effect.cooldown_max);
                        }
                    }
                }
            }
        }
    }

    private bool GetEffect(string key, out SoundSets.SoundEffect effect)
    {
        bool result = soundSet.effects != null && soundSet.effects.ContainsKey(key);
        if (result)
        {
            effect = soundSet.effects[key];
            return result;
        }
        
        effect = null;
        return result;
    }

    private string GetStepPath()
    {
        // With step_base B and ground sand this gives event:/Movement/BWalk_sand. Any {ground}
        // left in step_base is also replaced.
        return string.Format("event:/Movement/{0}Walk_{1}", soundSet.step_base, groundMaterial).Replace("{ground}", groundMaterial);
    }

    private string GetPath(string key, SoundSets.SoundEffect effect)
    {
        string path;
        // An explicit path wins. Otherwise the alias, or the key itself, is joined to effect_base:
        // base B and key attack give event:/Creatures/B/B_attack, or P/B_attack when effect_path
        // is P.
        if (effect != null && effect.path != null)
        {
            // json path foo/baa/moo
            path = effect.path;
        }
        else
        {
            // json alias foo/baa/moo_{key_alias}
            string mid = key;
            if (effect != null && effect.alias != null)
            {
                mid = effect.alias;
            }
            
            if (soundSet.effect_path != null)
            {
                path = string.Format("{0}/{1}_{2}", soundSet.effect_path, soundSet.effect_base, mid);
            }
            else
            {
                path = string.Format("event:/Creatures/{0}/{0}_{1}", soundSet.effect_base, mid);
            }
        }
        
        path = path.Replace("{ground}", groundMaterial); // hack for when dealing with ground sounds

        return path;
    }

    public string GetEffectPath(string key)
    {
        // Returns null for keys not in the set, and it does no fog-of-war check.
        if (GetEffect(key, out SoundSets.SoundEffect effect))
        {
            return GetPath(key, effect);
        }

        return null;
    }
}
