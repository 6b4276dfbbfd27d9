/*
 * Declares an empty marker MonoBehaviour and a MonoBehaviour holding a name, a number and
 * Interactiv entries.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Entities.Serialization;
using Unity.Scenes;
using Unity.Entities.Content;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;

public class InteractivTagMono : MonoBehaviour
{

}

//---------------
public class TestMono : MonoBehaviour
{
    public string Name;
    public int Number;
    public Interactiv[] Interactivs;

}
