/*
 * Counts down on the wall clock: Start records DateTime.Now and a threshold in seconds, and the
 * query methods measure against that start. If the clock has moved backwards, these methods
 * restart the count from now.
 */
using UnityEngine;
using System;

public class TimeSwitch
{
	public TimeSwitch(){}
	public TimeSwitch( float _time ){
		valve_ = _time;
	}

	public bool IsActive { get{ return active_; } }

	public void Start(){
		Start( valve_ );
	}
	public void Start( float _time ){
		valve_ = _time;
		preT_ = GetLocalTime();
		arrived_ = false;
		active_ = true;
		switchOnce_ = false;
	}

	public void StartOnce(){
		StartOnce( valve_ );
	}
	public void StartOnce( float _time ){
		Start(_time);
		switchOnce_ = true;
	}

	public bool IsArrived(){
		if( !active_ )
			return false;
		// Once the time has arrived, a repeating switch keeps returning true. A StartOnce switch
		// returns true a single time and false afterwards until it is started again.
		if( arrived_ )
			return !switchOnce_;

		TimeSpan deltaTime = GetLocalTime() - preT_;
		if( deltaTime.TotalSeconds < 0.0 ){
			preT_ = GetLocalTime();
			deltaTime = GetLocalTime() - preT_;
		}
		arrived_ = (float)deltaTime.TotalSeconds > valve_;
		return arrived_;
	}

	public void Stop(){
		active_ = false;
	}

	public float GetElapsedTime(){
		TimeSpan deltaTime = GetLocalTime() - preT_;
		if( deltaTime.TotalSeconds < 0.0 ){
			preT_ = GetLocalTime();
			deltaTime = GetLocalTime() - preT_;
		}
		return (float)deltaTime.TotalSeconds;
	}

	public float GetLeftTime(){
		TimeSpan deltaTime = GetLocalTime() - preT_;
		if( deltaTime.TotalSeconds < 0.0 ){
			preT_ = GetLocalTime();
			deltaTime = GetLocalTime() - preT_;
		}
		float ct = Mathf.Max( valve_ - (float)deltaTime.TotalSeconds, 0f );
		return ct;
	}

	public float GetRatio(){
		// With a threshold of 4 and 1 second elapsed, the ratio is 0.25.
		float ratio = GetElapsedTime() / valve_;
		ratio = Mathf.Clamp( ratio, 0f, 1f );
		return ratio;
	}

	public void AddValve(float _time){
		// Raising the threshold does not undo an arrival that has already been recorded.
		valve_ += _time;
	}

	// private
	DateTime preT_;
	float valve_;
	bool active_;
	bool arrived_;
	bool switchOnce_;

	DateTime GetLocalTime(){
		return DateTime.Now;
	}
}
