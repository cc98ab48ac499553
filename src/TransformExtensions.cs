/*
 * Extension methods that change one coordinate of a transform's world or local position, and that
 * empty a transform of its children.
 */
using UnityEngine;

public static class TransformExtensions
{
    public static void Set_Y(this Transform trans, float y)
    {
        // position returns a copy of the Vector3, so the copy is edited and then assigned back as
        // a whole.
        var pPos = trans.position;
        pPos.y = y;
        trans.position = pPos;
    }

    public static void SetLocal_X(this Transform trans, float x)
    {
        var pPos = trans.localPosition;
        pPos.x = x;
        trans.localPosition = pPos;
    }

    public static void SetLocal_Y(this Transform trans, float y)
    {
        var pPos = trans.localPosition;
        pPos.y = y;
        trans.localPosition = pPos;
    }

    public static void SetLocal_Z(this Transform trans, float z)
    {
        var pPos = trans.localPosition;
        pPos.z = z;
        trans.localPosition = pPos;
    }

    /// <summary>
    /// Children are detached at once and destroyed, so new children can be laid out in the same
    /// frame.
    /// </summary>
    public static void RemoveAllChildren(this Transform target)
    {
        // Runs from the last child down, since detaching a child shifts the indices of the ones
        // after it. Destroy is deferred, so it is the detach that empties the transform at once.
        for (int i = target.childCount - 1; i >= 0; i--)
        {
            var pChild = target.GetChild(i);
            pChild.SetParent(null);
            Object.Destroy(pChild.gameObject);
        }
    }
}
