/*
 * Asset holding the radio messages, with one daily message per game day.
 */
using UnityEngine;


[CreateAssetMenu(fileName = "Radiophone")]
public class RadiophoneData : ScriptableObject
{
    public string[] dailyMessages;

    public string examinationTutorial;
    public string psychotronTutorial;
    public string sanitronTurorial;

    public string demoStartMessage;
    public string demoOverMessage;

    public string GetDailyMessage()
    {
        int currentDay = GameDataManager.Instance.GetCurrentDay();

        // Days past the end of the list yield an empty message.
        if(currentDay > dailyMessages.Length)
        {
            return "";
        }

        // Days are counted from 1, so day 1 reads index 0.
        return dailyMessages[currentDay - 1];
    }
}
