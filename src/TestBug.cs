using UnityEngine;

public class TestBug : MonoBehaviour {

	void Start () {
		// Get the time the lesson is over:
		System.TimeSpan timeOfLesson = new System.TimeSpan(17,0,0);
		
		// Get the current time:
		System.TimeSpan timeNow = new System.TimeSpan( System.DateTime.Now.Hour, System.DateTime.Now.Minute, System.DateTime.Now.Second);
		
		// Get the difference between these 2 TimeSpans:
		System.TimeSpan elapsedTime = timeOfLesson.Subtract (timeNow);
		// CompareTo returns 1 only while 17:00 is still ahead. From 17:00 on, the target becomes 1
		// day 15 h, e.g. 18:00 now gives 21 h.
		if (timeOfLesson.CompareTo (timeNow) != 1) {
			timeOfLesson = new System.TimeSpan (1, 15, 0, 0);
			elapsedTime = timeOfLesson.Subtract (timeNow);
		}
	}
}
