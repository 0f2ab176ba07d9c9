/*
 * Moves a transform under a new parent and to a given sibling index, either from a preset entry in
 * the serialized data array or from explicit arguments.
 */
using System;
using UnityEngine;

public class HierarchyChanger : MonoBehaviour
{
    [SerializeField]
    HierarchyChangerData[] data;

    public void ChageHierarchy(int dataIndex)
    {
        ChageHierarchy(data[dataIndex]);
    }

    public void ChageHierarchy(HierarchyChangerData data)
    {
        data.transform.SetParent(data.newParent);
        // The index is set after reparenting because it counts positions among the new parent's
        // children.
        data.transform.SetSiblingIndex(data.newSiblingIndex);
    }
    public void ChageHierarchy(Transform transform, Transform newParent, int newSiblingIndex)
    {
        transform.SetParent(newParent);
        transform.SetSiblingIndex(newSiblingIndex);
    }

    [Serializable]
    public struct HierarchyChangerData
    {
        public Transform transform;
        public Transform newParent;
        public int newSiblingIndex;
    }
}
