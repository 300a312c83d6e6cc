/*
 * Moves the radiophone body and its cover plate in opposite directions, returning a wait for the
 * one chosen to be awaited.
 */
using UnityEngine;

public class RadiophonePanel : MonoBehaviour
{
	[SerializeField] private ScreenShutHandler radiophoneBody;
	[SerializeField] private ScreenShutHandler plate;
	[SerializeField] private Mouth radiophoneMouth;

	public YieldInstruction Show(bool visible)
	{
		gameObject.SetActive(true);
		if (radiophoneBody.isOpen == visible)
		{
			radiophoneBody.Set(visible);
			return plate.Set(!visible);
		}

		plate.Set(!visible);
		return radiophoneBody.Set(visible);
	}
	
	public YieldInstruction ShowEmpty()
	{
		gameObject.SetActive(true);
		// With the plate already closed, only the body's close is returned and awaited.
		if (plate.isClosed)
		{
			return radiophoneBody.Close();
		}
		else
		{
			radiophoneBody.Close();
			return plate.Close();
		}
	}

	public bool IsVisible()
	{
		return !radiophoneBody.isClosed;
	}
}
