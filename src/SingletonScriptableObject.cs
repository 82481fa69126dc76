/*
 * Abstract ScriptableObject base with a protected constructor and no members of its own.
 */
using UnityEngine;
public abstract class SingletonScriptableObject : ScriptableObject
{
    protected SingletonScriptableObject() { }
}
