/*
 * Sprite animation whose per-frame duration can come from a cycling array instead of one
 * frameRate.
 */
using UnityEngine;

public class CustomTimedSpriteAnimation : SimpleSpriteAnimation
{
    public float[] customFrameRates;

    protected override void HandleTime()
    {
        if (timeOfLastFrame + CurrentFrameTime() > Time.time)
        {
            return;
        }
        timeOfLastFrame = Time.time;
        NextFrame();
    }

    float CurrentFrameTime()
    {
        if (customFrameRates != null)
        {
            // Modulo wraps the index, e.g. frame 5 with 3 entries uses entry 2.
            return customFrameRates[currentFrame % customFrameRates.Length];
        }
        return frameRate;
    }
}
