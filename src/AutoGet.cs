using System;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Marks a field that AutoGet fills with the component of the field's type on the same
/// GameObject.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class AutoGetAttribute : Attribute
{
}

/// <summary>
/// Fills every [AutoGet] field of the components on its GameObject. It runs before every other
/// script, so the fields are set before any Awake reads them.
/// </summary>
[DefaultExecutionOrder(-10000)]
public class AutoGet : MonoBehaviour
{
    void Awake()
    {
        foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour>())
        {
            for (Type t = behaviour.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsDefined(typeof(AutoGetAttribute), false))
                    {
                        // A type that is not on this GameObject leaves the field null.
                        field.SetValue(behaviour, GetComponent(field.FieldType));
                    }
                }
            }
        }
    }
}
