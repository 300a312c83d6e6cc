/*
 * Cycles a list of sprites on an Image. While running, Update calls HandleTime, which advances one
 * frame after each frameRate seconds. Looping, stopping on the last frame and manual frame setting
 * all change currentFrame and redraw through UpdateCurrentFrame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class SimpleSpriteAnimation : MonoBehaviour 
{
    public Image displayImage;
    public List<Sprite> sprites;
    public bool loop = true;
    public float frameRate = 0.1f;
    protected float timeOfLastFrame;
    protected int currentFrame;
    public bool running = true;
    public bool stopOnLastFrame;

    public float Duration
    {
        // Seconds per full cycle, e.g. 0.1 × 8 sprites = 0.8.
        get { return frameRate * sprites.Count; }
    }

    public void Update()
    {
        if (!running)
            return;

        HandleTime();
    }

    protected virtual void HandleTime()
    {
        if (timeOfLastFrame + frameRate > Time.time)
            return;

        timeOfLastFrame = Time.time;

        NextFrame();
    }

    void Start()
    {
        timeOfLastFrame = Time.time;

        if (displayImage == null)
            displayImage = GetComponent<Image>();
    }

	public void Stop()
    {
        displayImage.sprite = sprites[0];
        running = false;
    }

    public void Pause()
    {
        running = false;
    }

    public void Resume()
    {
        // Restarts the timer so the next advance comes a full frameRate later.
        timeOfLastFrame = Time.time;
        running = true;
        UpdateCurrentFrame();
    }

    public void NextFrame()
    {
        currentFrame++;
        // With 4 sprites, stopOnLastFrame pauses on reaching index 3. Without loop, stepping past
        // 3 pauses, and the modulo wraps to 0, showing the first sprite. An empty list makes the
        // modulo throw.
        if (currentFrame == sprites.Count-1 && stopOnLastFrame)
        {
            Pause();
        }
        if (currentFrame == sprites.Count && !loop)
        {
            Pause();
        }
        
        currentFrame %= sprites.Count;

        UpdateCurrentFrame();
    }

    public void SetCurrentFrame(int frame)
    {
        timeOfLastFrame = Time.time;
        currentFrame = frame % sprites.Count;
        UpdateCurrentFrame();
    }

    public virtual void UpdateCurrentFrame()
    {
        displayImage.sprite = sprites[currentFrame];
    }

    public void SetRunning(bool running)
    {
        timeOfLastFrame = Time.time;
        this.running = running;
    }
}
