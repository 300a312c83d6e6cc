/*
 * Extension methods on Transform that overwrite one or more coordinates of the world or local
 * position, set a Z rotation, floor the local position to whole numbers, or run an action on every
 * component of a type beneath a transform. Each setter builds a new Vector3 and assigns it in one
 * step, copying the untouched coordinates from the current value. This is needed because position
 * returns a Vector3 struct by value, so its fields cannot be set in place.
 */
using System;
using UnityEngine;

public static class TransformExtensions
{
    public static void CallOnChildrenComponents<T>(this Transform transform, Action<T> action) where T : Component
    {
        // GetComponentsInChildren also returns components on this transform itself, and with this
        // default overload it skips inactive objects.
        foreach (var comp in transform.GetComponentsInChildren<T>())
            action(comp);
    }

    /// <summary>
    /// Keeps the current world Z, so only X and Y change.
    /// </summary>
    public static void SetPossition(this Transform transform, float x, float y) {
        transform.position = new Vector3(x, y, transform.position.z);
    }

    public static void SetPossition(this Transform transform, Vector2 position) {
        transform.position = new Vector3(position.x, position.y, transform.position.z);
    }

    public static void SetPossition(this Transform transform, float x, float y, float z) {
        transform.position = new Vector3(x, y, z);
    }

    public static void SetXPossition(this Transform transform, float value) {
        transform.position = new Vector3(value, transform.position.y, transform.position.z);
    }

    public static void SetYPossition(this Transform transform, float value) {
        transform.position = new Vector3(transform.position.x, value, transform.position.z);
    }

    public static void SetZPossition(this Transform transform, float value) {
        transform.position = new Vector3(transform.position.x, transform.position.y, value);
    }


    public static void SetLocalPossition(this Transform transform, float x, float y) {
        transform.localPosition = new Vector3(x, y, transform.localPosition.z);
    }

    public static void SetLocalPossition(this Transform transform, float x, float y, float z) {
        transform.localPosition = new Vector3(x, y, z);
    }

    public static void SetLocalXPossition(this Transform transform, float value) {
        transform.localPosition = new Vector3(value, transform.localPosition.y, transform.localPosition.z);
    }

    public static void SetLocalYPossition(this Transform transform, float value) {
        transform.localPosition = new Vector3(transform.localPosition.x, value, transform.localPosition.z);
    }

    public static void SetLocalZPossition(this Transform transform, float value) {
        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, value);
    }


    /// <summary>
    /// Local X and Y rotation are set to 0 rather than kept, so a local rotation of (30, 0, 0)
    /// becomes (0, 0, value).
    /// </summary>
    public static void SetLocalEulerZAngle(this Transform transform, float value) {
        transform.localEulerAngles = new Vector3(0, 0, value);
    }

    /// <summary>
    /// Works in world space, and world X and Y rotation also become 0.
    /// </summary>
    public static void SetGlobalEulerZAngle(this Transform transform, float value) {
        transform.eulerAngles = new Vector3(0, 0, value);
    }

    public static void RoundLocalPossition(this Transform transform)
    {
        // Floors each component rather than rounding it, so 2.7 becomes 2 and -0.3 becomes -1.
        transform.localPosition = new Vector3(Mathf.FloorToInt(transform.localPosition.x), Mathf.FloorToInt(transform.localPosition.y), Mathf.FloorToInt(transform.localPosition.z));
    }
}
