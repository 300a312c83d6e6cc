/*
 * Animates the ear phone. FoldOut slides it 20 units up from its local origin along a curve and
 * replays the fold-out frames from the first. Hide only rewinds the frames to 0 and does not move
 * the phone back.
 */
using UnityEngine;

public class EarPhone : MonoBehaviour 
{
    public SimpleSpriteAnimation foldOutAnimation;
    public AnimationCurve        foldOutAnimationCurve;
    public float                 foldOutDuration;

    public void FoldOut() {
        this.TweenLocalPosition(
            from:     Vector3.zero,
            to:       new Vector3(0, 20, 0),
            duration: foldOutDuration,
            playbackMode: TweenExtension.PlaybackMode.Forward,
            pixelPerfect: false,
            curve:    foldOutAnimationCurve
        );

        foldOutAnimation.SetCurrentFrame(0);
        foldOutAnimation.Resume();
    }

    public void Hide() {
        foldOutAnimation.SetCurrentFrame(0);
    }
}
