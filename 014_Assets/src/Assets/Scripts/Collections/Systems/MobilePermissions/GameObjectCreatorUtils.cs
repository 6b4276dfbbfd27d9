/*
 * Static helpers that build a named cube primitive at a world position and give its renderer a
 * material. CreateObjectWithMesh also sets the rotation and swaps the cube's mesh for the given
 * one. CreateObjectWithMaterial assigns an existing material, while the other two helpers build a
 * new material from the shader.
 */
using Unity.Mathematics;
using UnityEngine;

public struct GameObjectCreatorUtils
{
    public static GameObject CreateObjectWithMesh(Mesh mesh, Shader shader, string name, float3 position, quaternion rotation)
    {
        // CreatePrimitive supplies the MeshFilter and MeshRenderer that the GetComponent calls
        // below rely on. Its BoxCollider keeps the cube's bounds even after the mesh is replaced.
        GameObject targetObj = GameObject.CreatePrimitive(PrimitiveType.Cube);
        targetObj.name = name;

        Transform t = targetObj.transform;
        t.position = position;
        t.rotation = rotation;

        targetObj.GetComponent<MeshFilter>().sharedMesh = mesh;
        Material material = new Material(shader);
        targetObj.GetComponent<MeshRenderer>().sharedMaterial = material;

        return targetObj;
    }

    public static GameObject CreateObjectWithMaterial(Material material, string name, float3 position)
    {
        GameObject targetObj = GameObject.CreatePrimitive(PrimitiveType.Cube);
        targetObj.name = name;

        Transform t = targetObj.transform;
        t.position = position;

        targetObj.GetComponent<MeshRenderer>().sharedMaterial = material;

        return targetObj;
    }

    public static GameObject CreateObjectWithTexture(Texture texture, Shader shader, string name, float3 position)
    {
        GameObject targetObj = GameObject.CreatePrimitive(PrimitiveType.Cube);
        targetObj.name = name;

        Transform t = targetObj.transform;
        t.position = position;

        MeshRenderer renderer = targetObj.GetComponent<MeshRenderer>();

        Material material = new Material(shader);
        material.mainTexture = texture;
        renderer.sharedMaterial = material;

        return targetObj;
    }
}
