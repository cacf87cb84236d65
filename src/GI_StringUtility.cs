using UnityEngine;

//text for the race HUD.
public static class GI_StringUtility {
	//minutes:seconds.milliseconds, 83.456 gives "1:23.456"; no time (infinity) gives "-:--.---".
	public static string FormatTime(float seconds) {
		if(float.IsInfinity(seconds) || float.IsNaN(seconds))
			return "-:--.---";
		
		long milliseconds = (long)System.Math.Round(System.Math.Max(0.0, (double)seconds) * 1000.0);
		return string.Format("{0}:{1:00}.{2:000}", milliseconds / 60000, (milliseconds / 1000) % 60, milliseconds % 1000);
	}
	
	//the English ordinal: 1st, 2nd, 3rd, 4th, 11th, 12th, 13th, 21st.
	public static string FormatPosition(int position) {
		string suffix = "th";
		int lastTwo = Mathf.Abs(position) % 100;
		if(lastTwo < 11 || lastTwo > 13) {
			switch(lastTwo % 10) {
				case 1: suffix = "st"; break;
				case 2: suffix = "nd"; break;
				case 3: suffix = "rd"; break;
			}
		}
		return position + suffix;
	}
}
