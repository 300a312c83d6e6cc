/*
 * Drives the stress and personality bars and their icons from GameDataManager's current patient.
 * Update calls SetBars and then SetIcons, so the flashing chosen in SetIcons overrides the device
 * highlight from SetBars on the same frame. SetBars shows health inverted as stress and highlights
 * a bar when the selected device raises that stat. Awake registers a watcher that plays a sound
 * when the current patient goes from alive to dead.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using static GameDataManager;

public class PatientMonitor : MonoBehaviour
{

    public HealthBar healthBar;
    public HealthBar personalityBar;
    public Image healthIcon;
    public Image personalityIcon;

    public event Action PatientDied;

    void Awake()
    {
        // Having no current patient counts as alive, so clearing the patient does not trigger the
        // sound.
        MainUIHandler.Instance.Monitor(() => 
        {
            return GameDataManager.Instance.currentPatient == null || GameDataManager.Instance.currentPatient.alive;
        }, OnPatientAliveStateChanged);
    }

    private void OnPatientAliveStateChanged(bool wasAlive, bool isAlive)
    {
        if (wasAlive && !isAlive)
        {
            AudioHandler.Instance.personalityDestroyed.Play();
        }
    }

    void OnEnable()
    {
        SetBars();
        healthBar.UpdateVisualsInstant();
        personalityBar.UpdateVisualsInstant();
    }

    void Update()
    {
        SetBars();
        SetIcons();
    }

    public void ShowBars(bool show)
    {
        // Each ShowBars variant flips the bars' direction on every call, whatever value is passed.
        healthBar.flipper.SwapDirection();
        personalityBar.flipper.SwapDirection();

        healthBar.Show(show);
        personalityBar.Show(show);
    }

    public void ShowBars(bool showStress, bool showPersonality)
    {
        healthBar.flipper.SwapDirection();
        personalityBar.flipper.SwapDirection();

        healthBar.Show(showStress);
        personalityBar.Show(showPersonality);
    }

    public void ShowStressBarOnly(bool show = true)
    {
        healthBar.flipper.SwapDirection();
        healthBar.Show(show);
    }


    void SetIcons()
    {
        if (GameDataManager.Instance.currentPatient == null)
        {
            return;
        }


        personalityIcon.sprite = GameDataManager.Instance.currentPatient.data.personality.iconSmallForPersonalityBar;
        personalityIcon.gameObject.SetActive(GameDataManager.Instance.currentPatient.hasPersonality);
        healthIcon.gameObject.SetActive(GameDataManager.Instance.currentPatient.alive);

        // Toggles every quarter second, since the integer part of time × 4 changes parity four
        // times per second.
        var highlightTimer = (int)(Time.time * 4) % 2 == 0; 

        // Personality flashes at exactly 1 point or while its bar animation difference is
        // positive; health flashes at 1 or less or while its difference is negative.
        if(GameDataManager.Instance.currentPatient.personalityPoints == 1 || personalityBar.BarAnimationDiff() > 0f)
        {
            personalityIcon.material = highlightTimer ? MainUIHandler.Instance.highlightedMaterial : null;
            personalityBar.fill.material = highlightTimer ? MainUIHandler.Instance.highlightedMaterial : null;
        }
        if(GameDataManager.Instance.currentPatient.healthPoints <= 1 || healthBar.BarAnimationDiff() < 0f)
        {
            healthIcon.material = highlightTimer ? MainUIHandler.Instance.highlightedMaterial : null;
            healthBar.fill.material = highlightTimer ? MainUIHandler.Instance.highlightedMaterial : null;
        }

        // During treatment the personality icon blinks in half-second steps when the patient had a
        // personality at the start, has lost it, and an equipped device restores it to 6.
        if(Patient.Get() != null && Patient.Get().hadPersonalityAtStartOfTreatment && DeviceSelector.isInTreatment && 
            GameDataManager.Instance.DeviceInfo.Exists(d => d.data.personalityOnSucces == 6 && d.equipped) && !Patient.Get().stats.hasPersonality)
        {
            personalityIcon.gameObject.SetActive((int)(Time.time * 2) % 2 == 0);
        }
        
    }

    void SetBars()
    {

        if (GameDataManager.Instance.currentPatient == null)
        {
            return;
        }
        // The fill shows stress, so health 6 gives 0 and health 4 gives about 0.33.
        healthBar.SetValue(1 - GameDataManager.Instance.currentPatient.healthPoints / 6f);
        personalityBar.SetValue(GameDataManager.Instance.currentPatient.personalityPoints / 6f);

        Device d = MainUIHandler.Instance.deviceSelector.currentDevice;
        if (d && d.data.personalityOnSucces > 0)
        {
            personalityIcon.material = MainUIHandler.Instance.highlightedMaterial;
            personalityBar.fill.material = MainUIHandler.Instance.highlightedMaterial;
        }
        else
        {
            personalityIcon.material = null;
            personalityBar.fill.material = null;
        }

        if (d && d.data.healthOnSucces > 0)
        {
            healthIcon.material = MainUIHandler.Instance.highlightedMaterial;
            healthBar.fill.material = MainUIHandler.Instance.highlightedMaterial;
        }
        else
        {
            healthIcon.material = null;
            healthBar.fill.material = null;
        }
    }

    public void ShowNothing()
    {
        // UltraHigh priority is used so the bottom-right screen clears over any message already
        // shown there.
        MainUIHandler.Instance.bottomRightTV.Clear(Priority.UltraHigh);
        MainUIHandler.Instance.topRightTV.ShowNothing();
        ShowBars(false);
        MainUIHandler.Instance.midRightSlimPanel.ShowNothing();
    }

    /// <summary>
    /// Sets the values and snaps both bars to them without animating, as OnEnable does.
    /// </summary>
    public void UpdateInstant()
    {
        SetBars();
        healthBar.UpdateVisualsInstant();
        personalityBar.UpdateVisualsInstant();
    }


}
