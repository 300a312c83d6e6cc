/*
 * When enabled, starts the anchor's music unless its loop is already the current track: it gives
 * MusicHandler a null track, plays a jingle and schedules the loop 1.05 seconds later. It also
 * resets both lips to y 0 and starts position tweens between zero and small vertical offsets.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RasmussenNewsAnchor : MonoBehaviour
{
	private Patient patient;

	public Image upperLip;
	public Image lowerLip;

	public List<Sprite> angryMouthAnimation;
	public List<Sprite> happyMouthAnimation;
	public List<Sprite> sadMouthAnimation;
	public List<Sprite> talkingMouthAnimation;

	public AudioInfo jingle;
	public AudioData audioLoop;

	private void OnEnable()
	{
		if (MusicHandler.Instance.CurrentTrack != audioLoop)
		{
			MusicHandler.Instance.PlayTrack(null, false, false, 1, true);
			jingle.Play(1, 1);
			this.Invoke(PlayLoop, 1.05f);
		}

		Debug.Log(gameObject.name);
		upperLip.transform.SetLocalYPossition(0);
		lowerLip.transform.SetLocalYPossition(0);
		upperLip.TweenLocalPosition(Vector3.zero, new Vector3(0, 6, 0), 1.25f, 0.25f, true);
		lowerLip.TweenLocalPosition(Vector3.zero, new Vector3(0, -4, 0), 1.25f, 0.25f, true);
	}

	void PlayLoop()
	{
		// Skips the loop if the object was disabled during the jingle delay.
		if (this.isActiveAndEnabled)
			MusicHandler.Instance.PlayTrack(audioLoop, false, false, 1, true);
	}

	private void OnDisable()
	{
	}

	// Update is called once per frame
	void Update()
	{

	}
}
