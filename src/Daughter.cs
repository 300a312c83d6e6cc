/*
 * Switches the patient between its normal view and a close-up when the variation changes. It also
 * points the face at the matching Eyes, so that expression updates reach the eyes that are
 * visible.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class Daughter : MonoBehaviour
{
    public GameObject closeUp;
    public Eyes normalEyes;
    public Eyes closeUpEyes;

    private Patient patient;

    void Awake()
    {
        patient = GetComponent<Patient>();
        patient.OnVariationSet += SetVariation;
    }

    void SetVariation(String value)
    {
        switch (value)
        {
            case "InContainer":
                closeUp.SetActive(false);
                patient.face.eyes = normalEyes;
                break;
            case "CloseUp":
                closeUp.SetActive(true);
                patient.face.eyes = closeUpEyes;
                break;
            // Any unrecognised variation falls back to the normal view, the same as InContainer.
            default:
                closeUp.SetActive(false);
                patient.face.eyes = normalEyes;
                break;
        }
    }

    void Update()
    {
    }
}
