/*
 * Base for treatment devices. OnDeviceAdded resets per-attachment state and binds the patient
 * Mount whose device matches this data. Subclasses call OnExecutionFlowStarted before checking an
 * answer, then AddSuccesStats or AddFailStats, which record the result in GameDataManager, treat
 * the patient and clear the execution-flow flag again. Per-patient counters survive removal and
 * re-adding and reset only when a different patient is present.
 */
using UnityEngine;

public abstract class Device : MonoBehaviour
{
	public abstract void OnTreatmentEnded();

	public abstract void OnDeviceRemoved();

	public void SetOnCooldown(float duration)
	{
		this.coolDownInfo.SetOnCooldown(duration);
	}

	public void OnExecutionFlowStarted()
	{
		this.isDoingExecutionFlow = true;
	}

	public void RemoveCoolDown()
	{
		this.coolDownInfo.RemoveCoolDown();
	}

	public void OnDeviceAdded()
	{
		this.numberOfSuccessesSinceDeviceAdded = 0;
		MainUIHandler.Instance.SendToBack(this.infoScreen.transform);
		this.mount = this.FindMountForCurrentPatient();
		base.gameObject.SetActive(true);
		// Re-adding the device for the same patient keeps its per-patient success counts.
		if (this.lastPatient != Patient.Get().data)
		{
			this.lastPatient = Patient.Get().data;
			this.numberOfSuccessesWithCurrentPatient = 0;
			this.numberOfConsecutiveSuccessesWithCurrentPatient = 0;
		}
		this.hasLookedAtDeviceInBookSinceAdded = false;
	}

	protected void AddSuccesStats()
	{
		GameDataManager.Instance.GetDevice(this.data).numberOfSuccesses++;
		this.numberOfSuccessesSinceDeviceAdded++;
		this.numberOfSuccessesWithCurrentPatient++;
		this.numberOfConsecutiveSuccessesWithCurrentPatient++;
		Patient.Get().Treat(this.data, true);
		MainUIHandler.Instance.deviceSelector.OnSymptomRemoved();
		this.isDoingExecutionFlow = false;
	}

	protected void AddFailStats()
	{
		GameDataManager.Instance.GetDevice(this.data).numberOfFails++;
		Patient.Get().Treat(this.data, false);
		// A failure resets only the consecutive streak; the other success counters keep their
		// values.
		this.numberOfConsecutiveSuccessesWithCurrentPatient = 0;
		this.isDoingExecutionFlow = false;
	}

	public virtual Mount FindMountForCurrentPatient()
	{
		// Inactive children are searched too; the first Mount for this device wins, and null is
		// returned if none matches.
		Mount[] mounts = Patient.Get().transform.GetComponentsInChildren<Mount>(true);
		for (int i = 0; i < mounts.Length; i++)
		{
			if (mounts[i].device == this.data)
			{
				return mounts[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Ends any running execution flow and dismounts only when a mount was found at add time.
	/// </summary>
	public virtual void Decouple()
	{
		this.isDoingExecutionFlow = false;
		if (this.mount != null)
		{
			this.mount.DismountFromPatient();
		}
	}

	public int NumberOfCorrectUses()
	{
		return GameDataManager.Instance.GetDevice(this.data).numberOfSuccesses;
	}

	public int NumberOfFails()
	{
		return GameDataManager.Instance.GetDevice(this.data).numberOfFails;
	}

	public int NumberOfUses()
	{
		return GameDataManager.Instance.GetDevice(this.data).NumberOfUses;
	}

	public DeviceData data;

	[Header("Parts")]
	public GameObject infoScreen;

	public CanvasGroup controls;

	public Mount mount;

	public CooldownInfo coolDownInfo = new CooldownInfo();

	[HideInInspector]
	public int numberOfSuccessesSinceDeviceAdded;

	[HideInInspector]
	public int numberOfSuccessesWithCurrentPatient;

	[HideInInspector]
	public int numberOfConsecutiveSuccessesWithCurrentPatient;

	[HideInInspector]
	public bool hasLookedAtDeviceInBookSinceAdded;

	private PatientData lastPatient;

	[HideInInspector]
	public bool isDoingExecutionFlow;
}
