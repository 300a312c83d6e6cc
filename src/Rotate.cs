/*
 * Spins the object about local Z at frequency turns per second, in the direction set by clockWise;
 * randomStartRotation picks a random start angle and direction.
 */
using UnityEngine;

public class Rotate : MonoBehaviour
{
    public float frequency;
    public bool clockWise;
    public bool randomStartRotation;

    private void Start()
    {
        if(randomStartRotation)
        {
            clockWise = MathUtils.CoinFlip();
            transform.SetLocalEulerZAngle(Random.Range(0, 360));
        }
    }

    void Update()
    {
        transform.SetLocalEulerZAngle(transform.localEulerAngles.z + Time.deltaTime * frequency * 360 * (clockWise ? -1 : 1));
    }
}
