/*
 * Tracks a cooldown timed either by Unity's Time.time or by GameDataManager's currentTime, and
 * records the patient and day it was set for. SetOnCooldown starts or extends the timer, TimeLeft
 * computes the remainder from the chosen clock, and ShouldStillBeOnCooldown also ends the cooldown
 * once the patient or day changes or the game clock is not above zero.
 */
using UnityEngine;

public class CooldownInfo
{
	public CooldownInfo()
	{
	}

	public CooldownInfo(bool ignorePausedTime)
	{
		this.ignorePausedTime = ignorePausedTime;
	}

	/// <summary>
	/// A null instance converts to false; otherwise only the flag is read, so an expired but
	/// uncleared cooldown still converts to true.
	/// </summary>
	public static implicit operator bool(CooldownInfo info)
	{
		return info != null && info.isOnCooldown;
	}

	public void SetOnCooldown(float duration)
	{
		// A shorter request never shortens a running cooldown: with 5 left, asking for 3 keeps the
		// old timing, while patient and day below are refreshed either way.
		if (!this.isOnCooldown || this.TimeLeft() < duration)
		{
			this.isOnCooldown = true;
			if (this.ignorePausedTime)
			{
				this.gameTimeOfStartedCooldown = Time.time;
			}
			else
			{
				this.gameTimeOfStartedCooldown = GameDataManager.Instance.currentTime;
			}
			this.duration = duration;
		}
		this.patient = GameDataManager.Instance.currentPatient.data;
		this.day = GameDataManager.Instance.GetCurrentDay();
	}

	public void RemoveCoolDown()
	{
		this.isOnCooldown = false;
		this.gameTimeOfStartedCooldown = 0f;
		this.duration = 0f;
	}

	public bool ShouldStillBeOnCooldown()
	{
		return this.TimeLeft() > 0f && GameDataManager.Instance.currentTime > 0f && this.patient == GameDataManager.Instance.currentPatient.data && this.day == GameDataManager.Instance.GetCurrentDay();
	}

	public float TimeLeft()
	{
		if (!this.isOnCooldown)
		{
			return 0f;
		}
		if (this.ignorePausedTime)
		{
			return this.duration - (Time.time - this.gameTimeOfStartedCooldown);
		}
		return this.duration - (this.gameTimeOfStartedCooldown - GameDataManager.Instance.currentTime);
	}

	public bool isOnCooldown;

	public float gameTimeOfStartedCooldown;

	public float duration;

	public PatientData patient;

	public int day;

	public bool ignorePausedTime;
}
