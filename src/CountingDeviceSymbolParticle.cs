/*
 * Moves a UI symbol in a random unit direction and records its position before and after each
 * step. Init must run before Move.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class CountingDeviceSymbolParticle : MonoBehaviour
{
    public Vector2 velocity;
    public Image symbolDisplay;

    public Vector3 lastPosition;
    public Vector3 currentPosition;

    public bool isCorrectSymbol;

    public void Init()
    {
        lastPosition = transform.localPosition;
        currentPosition = transform.localPosition;
        // Each draw is an integer from -10 to 9. If both are 0, the normalized vector is zero and
        // the symbol never moves.
        velocity = new Vector2(UnityEngine.Random.Range(-10, 10), UnityEngine.Random.Range(-10, 10));
        velocity.Normalize();
        velocity *= 1f;
    }

    public void Move(float scalar)
    {
        lastPosition = transform.localPosition;
        // The step length is scalar, because velocity has unit length.
        transform.localPosition = new Vector2(transform.localPosition.x + velocity.x * scalar, transform.localPosition.y + velocity.y * scalar);
        currentPosition = transform.localPosition;
    }
}
