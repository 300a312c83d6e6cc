/*
 * Concrete map screen that uses MapScreenBase behaviour unchanged.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Random = System.Random;

public class MapScreen : MapScreenBase {

}
