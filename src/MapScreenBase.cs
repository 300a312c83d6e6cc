/*
 * Runs the map screen. It tracks the marker the player stands on and the marker last clicked, and
 * shows only markers that hold a visitable patient or an active event. Opening or closing the main
 * panel shutters acts as a full-screen map mode, driven by the scroll wheel or a toggle. ShowMap
 * fills currentLocation on first use, OnMarkerClicked records newLocation and forwards it to the
 * main UI, and TravelToSelected makes it current. It also places patients on free locations and
 * turns map distance into a travel time, reading and writing the GameDataManager and MainUIHandler
 * singletons throughout.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MapScreenBase : MonoBehaviour {
    public GameObject map;
    public RectTransform normalViewPort;
    public RectTransform mapConfiner;
    /// <summary>
    /// The marker the player is at; null until ShowMap or SetCurrentLocationFromID finds one.
    /// </summary>
    public LocationMarker currentLocation { get; private set; }
    /// <summary>
    /// The last clicked marker; TravelToSelected copies it into currentLocation.
    /// </summary>
    public LocationMarker newLocation { get; private set; }
    public List<LocationMarker> markers;
    public LocationMarker homeMarker;
    public CanvasGroup controls;
    public Image travelDot;
    public GameObject locationArrowPrefab;
    /// <summary>
    /// Pool of event arrows that UpdateMarkers grows and reuses by index; arrows are only hidden,
    /// never removed.
    /// </summary>
    protected List<LocationArrow> activeLocationArrows = new List<LocationArrow>();
    /// <summary>
    /// Read by DistToLocation to lengthen travel time; this class never writes it, so it must hold
    /// a current value before DistToLocation runs.
    /// </summary>
    public int chachedMoneyForTravelCalculations;

    /// <summary>
    /// Re-enables the map controls after a patient visit and, while currentTime is above zero,
    /// re-selects the current marker so its panel is shown again.
    /// </summary>
    public void OnLeavePatient() {
        controls.interactable = true;
        if (GameDataManager.Instance.currentTime > 0) {
            CurrentMarkerClicked();
        }
    }

    public void CurrentMarkerClicked() {
        // The current patient is passed explicitly only when they stand at this very location;
        // otherwise the marker is selected with no patient.
        if (GameDataManager.Instance.currentPatient != null && GameDataManager.Instance.currentPatient.currentLocation == currentLocation.location) {
            OnMarkerClicked(currentLocation, patientToShow: GameDataManager.Instance.currentPatient);
        }
        else {
            OnMarkerClicked(currentLocation);
        }
    }

    void OnEnable() {        
    }

    void Update() {
        var mouseIsWithinMapWindow = DragOver.IsMouseWithinRect(GetViewPort());
        float mouseWheelValue = Input.GetAxis("Mouse ScrollWheel");

        // Only scrolling over the map viewport changes mode: a negative wheel value enters
        // full-screen, a positive one exits it.
        if (mouseWheelValue != 0 && mouseIsWithinMapWindow) {
            if (mouseWheelValue < 0) { //zoom out
                EnterFullScreenMapMode();
            }
            else { //zoom in
                ExitFullScreenMapMode();
            }
        }

        // While the left shutter reports closed, the combined frame replaces the outer frame and
        // both shutter graphics are hidden; this is re-evaluated every frame.
        if (MainUIHandler.Instance.mainPanelShutterLeft.isClosed) {
            MainUIHandler.Instance.outerFrame.enabled = false;
            MainUIHandler.Instance.combinedFrame.enabled = true;
            MainUIHandler.Instance.mainPanelShutterLeft.shutter.enabled = false;
            MainUIHandler.Instance.mainPanelShutterRight.shutter.enabled = false;
        }
        else {
            MainUIHandler.Instance.outerFrame.enabled = true;
            MainUIHandler.Instance.combinedFrame.enabled = false;
            MainUIHandler.Instance.mainPanelShutterLeft.shutter.enabled = true;
            MainUIHandler.Instance.mainPanelShutterRight.shutter.enabled = true;
        }
    }

    public RectTransform GetViewPort() {
        return normalViewPort;
    }

    public void ToggleFullScreenMapMode() {
        // Decides by the left shutter alone: if it is open, full-screen is active and is exited;
        // in any other state the code tries to enter it.
        if (MainUIHandler.Instance.mainPanelShutterLeft.isOpen) {
            ExitFullScreenMapMode();
        }
        else {
            EnterFullScreenMapMode();
        }
    }

    /// <summary>
    /// Full-screen mode here means opening both main panel shutters and the card panel. Every guard
    /// below must pass, and a left shutter that is neither closed nor open blocks both this method
    /// and ExitFullScreenMapMode.
    /// </summary>
    public void EnterFullScreenMapMode() {
        // Do not enter fullscreen mode if any important input per ui regiosn or esc are given
        if (!MainUIHandler.Instance.IsInputRegionsActive(left: false)) {
            return;
        }
        // Do not enter fullscreen mode if the map panel is not open
        if (!MainUIHandler.Instance.mapShutter.isOpen) {
            return;
        }
        // Do not enter fullscreen mode if any overlay menus are active
        if (MainUIHandler.Instance.NumberOfOverlayGameMenus() > 0) {
            return;
        }
        // Do not enter fullscreen mode if the start screen is shuttered
        if (!MainUIHandler.Instance.startScreenHandlerHandler.mainScreenShutter.isOpen) {
            return;
        }
        // Do not enter fullscreen mode if the start screen is not resting
        if (!MainUIHandler.Instance.startScreenHandlerHandler.mainScreenShutter.isResting) {
            return;
        }
        // If the panel is already open then don't do anything
        if (!MainUIHandler.Instance.mainPanelShutterLeft.isClosed) {
            return;
        }
        // If escape is pressed then dont spawn the map
        if (Input.GetKeyDown(KeyCode.Escape)) {
            return;
        }

        AudioHandler.Instance.stamp3.Play(1f, 0.5f);

        MainUIHandler.Instance.mainPanelShutterLeft.Open();
        MainUIHandler.Instance.mainPanelShutterRight.Open();
        MainUIHandler.Instance.mapScreen.cardPanel.Open();
    }

    public void ExitFullScreenMapMode() {
        //Do not exit the fullscreen map if it isnt active
        if (!MainUIHandler.Instance.mainPanelShutterLeft.isOpen) {
            return;
        }

        AudioHandler.Instance.stamp3.Play(1f, 0.5f);

        MainUIHandler.Instance.mainPanelShutterLeft.Close();
        MainUIHandler.Instance.mainPanelShutterRight.Close();
        MainUIHandler.Instance.mapScreen.cardPanel.Close();
    }

    /// <summary>
    /// Only the first call picks a location: the saved ID if one is set, else the home marker.
    /// Later calls keep currentLocation and just refresh the markers and re-enable the controls.
    /// </summary>
    public void ShowMap() {
        map.SetActive(true);
        if (currentLocation == null) {
            if (string.IsNullOrEmpty(GameDataManager.Instance.state.currentLocationID)) {
                currentLocation = homeMarker;
            }
            else {
                SetCurrentLocationFromID(GameDataManager.Instance.state.currentLocationID);
            }
        }
        UpdateMarkers();
        controls.interactable = true;
    }

    /// <summary>
    /// Rebuilds marker visibility and event arrows from scratch on each call. Arrows are handed out
    /// by arrowIndex in marker order, so with three pooled arrows and two event markers, arrows 0
    /// and 1 are reused and arrow 2 stays hidden; a fourth event marker would instantiate a new
    /// arrow under the map.
    /// </summary>
    public virtual void UpdateMarkers() {
        Debug.Log("Map markers and cards updated. Does this happen too often?");
        //Set current markers
        SetBorderOnCurrentLocationOnly();
        // The event list is fetched once and then checked with Contains for every marker.
        List<LocationData> eventLocations = MainUIHandler.Instance.eventHandler.GetActiveEventLocations();
        int arrowIndex = 0;
        //Deactivate all possible event arrows
        activeLocationArrows.Map(a => a.gameObject.SetActive(false));

        foreach (var marker in markers) {
            var patientAtMarker = marker.FindPatientOnThisLocation;
            // A patient counts only if one is found here and is AvailableForVisit.
            var isPatientLocation = patientAtMarker != null && patientAtMarker.AvailableForVisit;
            var isEventLocation = eventLocations.Contains(marker.location);
            if (isEventLocation) {//If Event Location - Assign an arrow to it
                LocationArrow currentArrow;
                if (activeLocationArrows.Count > arrowIndex) {
                    // If we already have an arrow assigned to this index - let's use that.
                    currentArrow = activeLocationArrows[arrowIndex];
                    currentArrow.gameObject.SetActive(true);
                }
                else {
                    // If we don't have an arrow - let's create one.
                    currentArrow = Instantiate(locationArrowPrefab, map.transform).GetComponent<LocationArrow>();
                    currentArrow.gameObject.SetActive(true);
                    activeLocationArrows.Add(currentArrow);
                }
                currentArrow.SetLocation(marker);

                arrowIndex++;
            }

            marker.SetVisibility(isPatientLocation || isEventLocation);//If Marker has a patient or is an event location, show it.
        }

    }

    //entry point for a button
    public void OnMarkerClicked(int index) {
        // An index outside markers throws ArgumentOutOfRangeException from the list indexer.
        OnMarkerClicked(markers[index]);
    }

    /// <summary>
    /// Leaves full-screen mode, clears the selection on both the current and the previously chosen
    /// marker, then records the click as newLocation. Without a current location the bottom right
    /// panel is cleared and nothing is forwarded; otherwise MainUIHandler shows the clicked
    /// location with the optional patient and the travel button flag.
    /// </summary>
    public virtual void OnMarkerClicked(LocationMarker marker, PatientStats patientToShow = null, bool showTravelButton = true) {
        ExitFullScreenMapMode();

        currentLocation?.GetComponent<UIButton>().Deselect();
        newLocation?.GetComponent<UIButton>().Deselect();
        newLocation = marker;
        if (currentLocation == null) {
            MainUIHandler.Instance.bottomRightButtonPanel.ShowNothing();
            return;
        }
        MainUIHandler.Instance.PatientMarkerClicked(newLocation, patientToShow, showTravelButton);
    }

    /// <summary>
    /// Disables the controls until ShowMap or OnLeavePatient turn them back on, and moves the
    /// border to the chosen marker. Only the marker reference changes; the saved currentLocationID
    /// is written by SetCurrentLocationFromID.
    /// </summary>
    public void TravelToSelected() {
        controls.interactable = false;

        currentLocation = newLocation;
        SetBorderOnCurrentLocationOnly();
    }

    public void SetCurrentLocationFromID(string locationID) {
        // The ID is saved before the lookup, so an ID with no matching marker is still stored
        // while currentLocation becomes null; markers with no location are skipped.
        GameDataManager.Instance.state.currentLocationID = locationID;
        currentLocation = markers.Find(m => m.location != null && m.location.uniqueIdentifier == locationID);
    }

    /// <summary>
    /// Does nothing if the patient already has a location ID. Otherwise the candidates come from
    /// the patient's whereabouts, or from every location that allows random visitors when the
    /// patient lists none.
    /// </summary>
    public void AssignLocationToPatient(PatientStats patient) {
        if (string.IsNullOrEmpty(patient.currentLocationID)) {
            var patients = GameDataManager.Instance.PatientStats;
            var availableLocations = new List<LocationData>();
            var locations = patient.data.whereaboutsInfo.GetLocations();
            var eventLocations = MainUIHandler.Instance.eventHandler.GetActiveEventLocations();
            if (locations.Count == 0) {
                Debug.Log("You have probably forgotten to assign any possible locations to this patient!");
                locations = GameDataManager.Instance.allLocations.Where(location => location.allowRandomVisitors);
            }
            // A candidate is kept if it is not the player's current location (unless this is the
            // current patient and money is 20 or less), no visitable patient already holds it, and
            // no active event uses it.
            foreach (var location in locations) {
                if (currentLocation == null || currentLocation.location != location
                    || (patient == GameDataManager.Instance.currentPatient && GameDataManager.Instance.GetCurrentMoney() <= 20)) {
                    if (patients.Find(p => p.currentLocationID == location.uniqueIdentifier && p.AvailableForVisit) == null 
                        && !eventLocations.Contains(location)) {
                        availableLocations.Add(location);
                    }
                }
                // else if a patient is close and they have less than 20 mins, we let patients overlap to prevent the player from having to wait for up to 3
                // hours just to get to the next patients
            }

            if (availableLocations.Count > 0) {
                LocationData chosenLocation = null;
                // With four available locations the biased walk runs only when priorityBias
                // exceeds 0.25; otherwise one location is picked uniformly.
                if (patient.data.whereaboutsInfo.priorityBias > 1f / availableLocations.Count) {
                    // Walks the list cyclically from index 0 and stops at the first location whose
                    // MathUtils.Chance roll with priorityBias succeeds, so earlier entries in
                    // whereabouts order are favoured.
                    int i = 0;
                    while (chosenLocation == null) {
                        if (MathUtils.Chance(patient.data.whereaboutsInfo.priorityBias)) {
                            chosenLocation = availableLocations[i];
                            break;
                        }
                        i++;
                        i %= availableLocations.Count;
                    }
                }
                else {
                    chosenLocation = availableLocations.RandomElement();
                }

                patient.currentLocationID = chosenLocation.uniqueIdentifier;
            }
            else if (locations.Count > 0) {
                Debug.Log("Giving a non-optimal location to: " + patient.data.patientName.Translation());
                patient.currentLocationID = locations.RandomElement().uniqueIdentifier;
            }
            else {
                Debug.Log("This should not happen!");
                patient.currentLocationID = GameDataManager.Instance.allLocations.RandomElement().uniqueIdentifier;
            }
        }
    }

    public void AssignLocationToPatient(PatientData patient) {
        // Resolves the data to its PatientStats through GameDataManager and applies the same
        // rules.
        AssignLocationToPatient(GameDataManager.Instance.GetPatient(patient));
    }

    /// <summary>
    /// Markers without a border are skipped.
    /// </summary>
    protected void HideAllBorders() {
        foreach (LocationMarker marker in markers) {
            marker.border?.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Leaves exactly one border visible, on the current marker, or none if currentLocation is
    /// null.
    /// </summary>
    private void SetBorderOnCurrentLocationOnly() {
        HideAllBorders();

        currentLocation?.border?.gameObject.SetActive(true);
    }

    /// <summary>
    /// Returns the travel minutes to marker, or 0 when it shares the current location;
    /// currentLocation must be set. The pixel distance is halved and scaled so that half the map
    /// height equals lengthOfDay, then reduced, snapped down to a multiple of 5 and padded by a
    /// money-dependent visit time.
    /// </summary>
    internal int DistToLocation(LocationMarker marker) {
        int travelTime = 0;
        int toNext = 0;
        int visitTime = 0;
        if (marker.location != this.currentLocation.location) {
            // Example: with lengthOfDay 600, a map height of 1000 and markers 200 apart, this
            // gives 600 / 500 * 100 = 120, and the next line makes it 96.
            float distPercent = GameDataManager.Instance.lengthOfDay / (map.GetComponent<RectTransform>().rect.height / 2) * ((marker.transform.localPosition - this.currentLocation.transform.localPosition).magnitude / 2);
            // 80 % of the distance
            float toNextLocation = .8f * distPercent;
            #region Split Distance at 50 mins
            // Beyond 50 the excess grows sublinearly: 96 becomes 50 + 46^0.8, about 71.4.
            if (toNextLocation > 50) {
                toNextLocation = 50 + Mathf.Pow(toNextLocation - 50, .8f);
            }
            #endregion
            // The Speeder tag halves the result.
            if (GameDataManager.Instance.state.HasTag(EventData.Tag.Speeder)) toNextLocation *= 0.5f;

            #region First Weeks travel times

            // During the first days the value is averaged with 50 and clamped between 35 + 15 *
            // DifficultyScalar and 100.
            if (GameDataManager.Instance.GetCurrentDay() < 4) {
                toNextLocation = (50 + toNextLocation) / 2;
                var min = 35 + 15 * GameDataManager.Instance.DifficultyScalar;
                var max = 100;
                toNextLocation = Mathf.Clamp(toNextLocation, min, max);
            }

            #endregion

            // Integer division floors to a multiple of 5, so 71.4 becomes 70.
            toNext = 5 * ((int)toNextLocation / 5);
            if (toNext < 100) {
                // Money of 30 adds (3 - 1) * 5 = 10 minutes, money below 10 yields -5, and easy
                // difficulty caps it at 5.
                int toVisit = (chachedMoneyForTravelCalculations / 10 - 1) * 5;
                if (GameDataManager.Instance.IsEasyDifficulty) {
                    toVisit = Mathf.Min(toVisit, 5);
                }
                // 5 if plan is not the same
                if (GameDataManager.Instance.currentTime >= toNext && GameDataManager.Instance.currentTime < toNext + toVisit && !GameDataManager.Instance.IsHardDifficulty) {
                    toNext = ((int)GameDataManager.Instance.currentTime / 5) * 5;
                }
                else {
                    toNext += toVisit;
                }
                toNext = Mathf.Min(100, toNext);
            }
            // Money above 40 adds a further 5 minutes after the cap of 100 above, so the total can
            // reach 105 before the final clamp.
            if (chachedMoneyForTravelCalculations > 40)
                visitTime += 5;
            travelTime = toNext + visitTime;

            #region Makes Sure Travel Time is Within Reason
            travelTime = Mathf.Clamp(travelTime, 5, (int)GameDataManager.Instance.lengthOfDay - 1);//Keeps the time between 5 mins and the length of the day
            #endregion
        }
        return travelTime;
    }
}
