/*
 * Resumes the sprite animation on a mount when its playback is requested.
 */
using UnityEngine;

[RequireComponent(typeof(SimpleSpriteAnimation))]
public class AnimatedMount : Mount
{
    public SimpleSpriteAnimation spriteAnimation;

    public void PlayAnimation()
    {
        spriteAnimation.Resume();
    }
}
