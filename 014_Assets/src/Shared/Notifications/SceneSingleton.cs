/*
 * Gives a MonoBehaviour subclass a static Instance, set in Awake and cleared when that same
 * instance is destroyed.
 */
using UnityEngine;

/// <summary>
/// One instance per scene lifecycle, ends with OnDestroy.
/// </summary>
public class SceneSingleton<T> : MonoBehaviour where T : SceneSingleton<T>
{
    public static T Instance { get; protected set; }

    private void Awake()
    {
        // A second instance destroys its own component and throws, leaving the first as Instance.
        if (Instance != null && Instance != this)
        {
            Destroy(this);
            throw new System.Exception("An instance of this singleton already exists.");
        }

        Instance = (T)this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
            ResetStatics();
    }

    public static void ResetStatics()
    {
        Instance = null;
    }
}
