using System.Collections.Generic;
using UnityEngine;

public class SimpleSpriteAnimationWithAudio : SimpleSpriteAnimation
{
    public bool matchSoundsToFrames = true;
    
    public List<AudioInfo> sounds;

    public override void UpdateCurrentFrame()
    {
        base.UpdateCurrentFrame();
        // The base update may have stopped the animation, in which case no sound plays, unless it
        // stopped to stay on its last frame.
        if(running == false && !(stopOnLastFrame && currentFrame == sprites.Count - 1))
        {
            return;
        }
        if(matchSoundsToFrames)
        {
            // Sounds are indexed by frame. A shorter list or a null entry leaves a frame silent.
            if(sounds.Count > currentFrame && sounds[currentFrame] != null)
            {
                sounds[currentFrame].Play(1, 1);
            }
        }
        else
        {
            // Otherwise every sound plays together each time the animation returns to frame 0.
            if(currentFrame == 0)
            {
                foreach (var sound in sounds)
                {
                    sound.Play(1, 1);
                }
            }
        }
    }
}
