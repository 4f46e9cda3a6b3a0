/*
 * Wrappers over Object.Instantiate that prepare each clone for the UI system. The clone is named
 * after the original plus a suffix, and BaseEventCreater.CreateAll and UINameNode.SetAllNameNode
 * run over its hierarchy. The two overloads that take only the original and a suffix also put the
 * clone under the original's parent with the same local transform. The others keep the placement
 * Unity gave from their arguments.
 */
using UnityEngine;

public static class UIObject
{
    static private void SetInstantiateObjTransform(Transform original, Transform instantiate)
    {
        // worldPositionStays is false so the copied local values below are relative to the
        // original's parent, placing the clone exactly over the original.
        instantiate.SetParent(original.parent, false);
        instantiate.localPosition = original.localPosition;
        instantiate.localScale = original.localScale;
        instantiate.localEulerAngles = original.localEulerAngles;
    }

    static private void OnGameObjectInstantiateFinish(GameObject original, GameObject instantiate, string szExt)
    {
        // String concatenation treats a null szExt as empty, so a null suffix names the clone
        // exactly like the original. Example: "Item" with "_1" gives "Item_1", replacing Unity's
        // "(Clone)" suffix.
        instantiate.name = original.name + szExt ?? string.Empty;
        SetInstantiateObjTransform(original.transform, instantiate.transform);
        // Renaming and placement are done first, so the event and name-node setup that follows
        // runs on the final name and hierarchy.
        BaseEventCreater.CreateAll(instantiate);
        UINameNode.SetAllNameNode(instantiate);
    }

    /// <summary>
    /// Used when the caller supplied a position or parent, which must not be overwritten by the
    /// original's transform.
    /// </summary>
    static private void OnGameObjectInstantiateFinishKeepTransform(GameObject original, GameObject instantiate, string szExt)
    {
        instantiate.name = original.name + szExt ?? string.Empty;
        BaseEventCreater.CreateAll(instantiate);
        UINameNode.SetAllNameNode(instantiate);
    }

    /// <summary>
    /// Position and rotation come from the caller, so the transform is kept.
    /// </summary>
    static public T Instantiate<T>(
        T original, Vector3 position, Quaternion rotation, string szExt) where T : UnityEngine.Component
    {
        T instantiate = Object.Instantiate<T>(original, position, rotation);
        OnGameObjectInstantiateFinishKeepTransform(original.gameObject, instantiate.gameObject, szExt);
        return instantiate;
    }

    /// <summary>
    /// worldPositionStays is forwarded to Unity, which decides whether the world pose is preserved
    /// under the new parent.
    /// </summary>
    static public T Instantiate<T>(
        T original, Transform parent, bool worldPositionStays, string szExt) where T : UnityEngine.Component
    {
        T instantiate = Object.Instantiate<T>(original, parent, worldPositionStays);
        OnGameObjectInstantiateFinishKeepTransform(original.gameObject, instantiate.gameObject, szExt);
        return instantiate;
    }

    static public T Instantiate<T>(
        T original, Transform parent, string szExt) where T : UnityEngine.Component
    {
        T instantiate = Object.Instantiate<T>(original, parent);
        OnGameObjectInstantiateFinishKeepTransform(original.gameObject, instantiate.gameObject, szExt);
        return instantiate;
    }

    static public T Instantiate<T>(
        T original, Vector3 position, Quaternion rotation, Transform parent, string szExt) where T : UnityEngine.Component
    {
        T instantiate = Object.Instantiate<T>(original, position, rotation, parent);
        OnGameObjectInstantiateFinishKeepTransform(original.gameObject, instantiate.gameObject, szExt);
        return instantiate;
    }

    /// <summary>
    /// With no parent or placement given, the clone is put beside the original with the original's
    /// local transform.
    /// </summary>
    static public T Instantiate<T>(
        T original, string szExt) where T : UnityEngine.Component
    {
        T instantiate = Object.Instantiate<T>(original);
        OnGameObjectInstantiateFinish(original.gameObject, instantiate.gameObject, szExt);
        return instantiate;
    }

    /// <summary>
    /// Caller-given position, rotation and parent are kept as Unity set them.
    /// </summary>
    static public GameObject Instantiate(
        GameObject original, Vector3 position, Quaternion rotation, Transform parent, string szExt)
    {
        GameObject instantiate = Object.Instantiate<GameObject>(original, position, rotation, parent);
        OnGameObjectInstantiateFinishKeepTransform(original, instantiate, szExt);
        return instantiate;
    }

    /// <summary>
    /// Unity places the clone under parent; only naming and UI setup are added.
    /// </summary>
    static public GameObject Instantiate(
        GameObject original, Transform parent, string szExt)
    {
        GameObject instantiate = Object.Instantiate<GameObject>(original, parent);
        OnGameObjectInstantiateFinishKeepTransform(original, instantiate, szExt);
        return instantiate;
    }

    /// <summary>
    /// Same as the generic form: the clone is placed beside the original under its parent.
    /// </summary>
    static public GameObject Instantiate(
        GameObject original, string szExt)
    {
        GameObject instantiate = Object.Instantiate<GameObject>(original);
        OnGameObjectInstantiateFinish(original, instantiate, szExt);
        return instantiate;
    }

    /// <summary>
    /// Position and rotation from the caller are kept.
    /// </summary>
    static public GameObject Instantiate(
        GameObject original, Vector3 position, Quaternion rotation, string szExt)
    {
        GameObject instantiate = Object.Instantiate<GameObject>(original, position, rotation);
        OnGameObjectInstantiateFinishKeepTransform(original, instantiate, szExt);
        return instantiate;
    }

    /// <summary>
    /// instantiateInWorldSpace is passed through to Unity unchanged.
    /// </summary>
    static public GameObject Instantiate(
        GameObject original, Transform parent, bool instantiateInWorldSpace, string szExt)
    {
        GameObject instantiate = Object.Instantiate<GameObject>(original, parent, instantiateInWorldSpace);
        OnGameObjectInstantiateFinishKeepTransform(original, instantiate, szExt);
        return instantiate;
    }
}
