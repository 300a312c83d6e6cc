/*
 * Holds the list of patient cards and has no behavior of its own.
 */
using System.Collections.Generic;
using UnityEngine;

public class PatientOverview : MonoBehaviour
{
    public List<PatientCard> patientCards; 
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
