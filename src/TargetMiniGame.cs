/*
 * Moves one lit lamp along the lamp indices listed in pattern on a fixed timer, and reports
 * whether the lit lamp is near the middle of the row. RunGame advances counter every waitTime
 * seconds and wraps it. Update gives the lamp at pattern[counter] pointSprite and gives every
 * other lamp noPointSprite.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TargetMiniGame : MonoBehaviour
{

    public Sprite pointSprite;
    public Sprite noPointSprite;


    public Image[] lamps;


    /// <summary>
    /// Each entry must be a valid lamp index.
    /// </summary>
    public int[] pattern = new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };


    public int counter = 0;

    /// <summary>
    /// Set in Awake, so it refers to whichever object woke last.
    /// </summary>
    public static TargetMiniGame instance;
    /// <summary>
    /// Being static, this step interval is shared by all instances.
    /// </summary>
    public static float waitTime = 0.08f;

    /// <summary>
    /// These static properties return fixed values and do not look at the lamps; IsTargetHit and
    /// GetHitQuality do.
    /// </summary>
    public static bool IsHit
    {
        get { return true; }
    }

    public static float HitQuality
    {
        get { return 1f; }
    }

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        StartCoroutine(RunGame());
    }

    private void OnDisable()
    {
        StopAllCoroutines();
    }

    void Update()
    {
        for (int i = 0; i < lamps.Length; i++)
        {
            if (i == pattern[counter])
            {
                lamps[i].sprite = pointSprite;
            }
            else
            {
                lamps[i].sprite = noPointSprite;
            }
        }
    }

    public bool IsTargetHit()
    {
        int middle = lamps.Length / 2;

        // Counts a hit only from two below the middle up to the middle. With 11 lamps the middle
        // is 5, so indices 3, 4 and 5 hit, while 6 and 7 miss.
        return (Mathf.Abs(pattern[counter] - middle) <= 2) && (!(pattern[counter] > middle));
    }

    public float GetHitQuality()
    {
        int middle = lamps.Length / 2;

        int diff = Mathf.Abs(pattern[counter] - middle);

        // Falls off with distance from the middle: index 5 gives 1, and index 3 gives 1/3.
        return 1f / (Mathf.Abs(diff) + 1);
    }

    public void ResumeGame()
    {
        // Starting a coroutine on an inactive object throws. Each call replaces the running loop.
        if (gameObject.activeInHierarchy)
        {
            StopAllCoroutines();
            StartCoroutine(RunGame());
        }
    }

    /// <summary>
    /// With the default 11 entries, the counter goes from 10 back to 0.
    /// </summary>
    IEnumerator RunGame()
    {
        while (true)
        {
            yield return new WaitForSeconds(waitTime);
            counter++;
            counter %= pattern.Length;
        }
    }

    private void OnDestroy()
    {
        StopAllCoroutines();
    }

}
