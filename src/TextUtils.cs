/*
 * Coroutine that types a message into a UI Text one character per step. The untyped tail stays in
 * the string inside a transparent colour tag. Bracketed markers are filled with live game values
 * or stripped and reported. Punctuation adds longer waits, and typing halts while the game is
 * paused. A static skip counter is reset at each start and shared by every running writer;
 * SkipCurrent raises it to speed the typing up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class TextUtils
{
	static string[] mediumPauseSymbols = new string[] { ":", ",", ";" };
    static string[] longPauseSymbols = new string[] { ".", "!", "?", "\n" };
    static string startSkipChar = "[";
    static string endSkipChar = "]";
	const float writingSpeed = 0.035f;
	
	/// <summary>
	/// 0 waits normally, 1 yields one frame per character, and 2 or more types the rest without
	/// yielding.
	/// </summary>
	static int skipClick;
	public  static void SkipCurrent()
    {
        skipClick++;
    }
	
	public static IEnumerator WriteOutLetters(Text textDisplay, string message, bool ignorePauses = false, Action<int> OnLetterWritten = null, Action OnPause = null, Action OnResumeFromPause = null, Action OnComplete = null, Action<string> onSkippedMessage = null, Action<float> onProgress = null)
	{
		skipClick = 0;
		var shortWait = new WaitForSeconds(writingSpeed);
        var mediumWait = new WaitForSeconds(0.35f);
        var longWait = new WaitForSeconds(0.35f);
		int charCount = 0;
		
        var message_to_show = "";
        textDisplay.text = message_to_show;
        
		while (charCount < message.Length)
		{
            // Checked before each character. OnPause and OnResumeFromPause bracket the wait until
            // gamePaused turns false.
            if(GameDataManager.Instance.gamePaused)
            {
                if(OnPause!=null)
                    OnPause();
                yield return new WaitWhile(()=> GameDataManager.Instance.gamePaused);
                if(OnResumeFromPause!=null)
                    OnResumeFromPause();
            }
			var c = message[charCount].ToString();

            // Skipp markings and do something depending on what marking did we skip
            if (c==startSkipChar)
            {
                // A '[' with no later ']' is typed as an ordinary character.
                var endSkipInd = message.IndexOf(endSkipChar, charCount + 1);
                if(endSkipInd != -1)
                {
                    var skippedText = message.Substring(charCount+1,endSkipInd-charCount-1);
                    // Do something about marking
                    if(skippedText.Length==1)
                    {
                        char markChar = skippedText[0];

                        // Replace fills every [S] at once with the value at this moment. The loop
                        // then repeats the same index, so the next pass types the first digit; K,
                        // D, T and C work alike.
                        if(markChar=='S')
						{
							message = message.Replace("[S]", GameDataManager.Instance.GetCurrentResearchPoints().ToString());
						}
						else if (markChar == 'K')
						{
							message = message.Replace("[K]", GameDataManager.Instance.GetCurrentMoney().ToString());
						}
						else if (markChar == 'D')
						{
							message = message.Replace("[D]", GameDataManager.Instance.GetCurrentDay().ToString());
						}
						else if (markChar == 'T')
						{
							message = message.Replace("[T]", ((int)GameDataManager.Instance.currentTime).ToString());
						}
						else if (markChar == 'C')
						{
							message = message.Replace("[C]", GameDataManager.Instance.state.treatmentReward.ToString());
						}
						else
						{
							if(onSkippedMessage!=null)
                                onSkippedMessage(skippedText);
							// After removal charCount points at the character following the
							// marker, which the next pass reads, so a marker right after is resolved too.
							message = message.Remove(charCount, (endSkipInd-charCount )+ 1 );
                        }
                        
                    }else
                    {
						// Empty and multi-character markers are always reported and removed, never
						// filled.
						if(onSkippedMessage!=null)
                            onSkippedMessage(skippedText);
						message = message.Remove(charCount, (endSkipInd-charCount )+ 1 );
                    }
                    if (charCount < message.Length)
                        continue;
                }
            }

			// Hidden characters keep their place in the layout, so lines don't reflow as typing
			// proceeds. At charCount 2 of "Hello", "Hel" shows and "lo" is hidden.
			if (charCount < message.Length)
				message_to_show = message.Substring(0, charCount + 1) + "<color=#00000000>" + message.Substring(charCount + 1) + "</color>";
			else
				message_to_show = message;	
			textDisplay.text = message_to_show;
			
			charCount++;
			
			// Reports the fraction typed, e.g. 3 of 12 characters gives 0.25.
			if(onProgress != null) onProgress((float)charCount/message.Length);
			
			if (OnLetterWritten != null) OnLetterWritten(charCount);
			
			// c is still '[' after a marker at the very end, so it never triggers a medium or long pause.
			if (!ignorePauses && mediumPauseSymbols.Contains(c))
			{
				// Medium pause after ':', ',' or ';'. The callbacks fire even when skip clicks
				// shorten or drop the wait.
				if (OnPause != null) OnPause();
        		if(skipClick < 2)
					yield return skipClick > 0 ? null : mediumWait;
				if (OnResumeFromPause != null) OnResumeFromPause();
			}
			else if (!ignorePauses && longPauseSymbols.Contains(c))
			{
				// Long pause after '.', '!', '?' or a newline, shortened the same way by skip
				// clicks.
				if (OnPause != null) OnPause();
                if(skipClick < 2)
					yield return skipClick > 0 ? null : longWait;
				if (OnResumeFromPause != null) OnResumeFromPause();
			}
			else if(skipClick < 2)
                yield return skipClick > 0 ? null : shortWait;
		}
		
		// Runs once every character of the message, with markers resolved, has been typed.
		if (OnComplete != null) OnComplete();
	}
}
