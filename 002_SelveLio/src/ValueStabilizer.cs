/*
 * Smooths a stream of floats or positions. Each call stores the new sample in a newest-first
 * history and returns an output that only moves to an older sample when every newer sample lies at
 * least as far from the current output as the one after it. The history holds boxed values that
 * each method casts back to its own type, and Clear resets both the history and the last output.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ValueStabilizer {
	private int _stableCheck = 1;
	public int stableCheck
    {
        get
        {
			return _stableCheck;
        }

        set
        {
			// Clamped to 0..5; 0 makes both methods return their input unchanged and store
			// nothing.
			_stableCheck=Mathf.Min(5, Mathf.Max(0, value));
        }
    }
	public bool enabled = true;
    private Type _cachedType;
    public Type cachedType
    {
        get
        {
			return _cachedType;
        }
    }

    private List<object> saveList=new List<object>();
	/// <summary>
	/// Null until the first output, and read as zero while null.
	/// </summary>
	private object lastValue;

	public ValueStabilizer(Type targetType)
	{
		_cachedType = targetType;
	}

    public void Clear()
    {
		saveList.Clear();
		lastValue = null;
    }

    public float stableFloat(float value)
    {
		if(_stableCheck==0)
		{
			return value;
		}
		saveList.Insert(0, value);
		bool isStable=true;
		float lastvalue = lastValue == null ? 0 : (float)lastValue;
		// Until more than stableCheck samples are held, the input itself is returned as the
		// output.
		if (saveList.Count > _stableCheck)
		{
			for (int i = 0; i < _stableCheck; i++)
			{
				float oldvalue = ((float)saveList[i])-lastvalue;
				float nextValue = ((float)saveList[i+1])-lastvalue;
				// Example: with stableCheck 2, last output 0 and history 3, 2, 1, the ratios 3/2
				// and 2/1 are both at least 1, so the output becomes 1.
				isStable &= oldvalue / nextValue >= 1;
			}
			lastvalue = isStable ? (float)saveList[_stableCheck] : lastvalue;
			// Trims the history to stableCheck entries, dropping the sample just used as output
			// and anything older.
			saveList.RemoveRange(_stableCheck,saveList.Count-_stableCheck);
		}
		else
		{
			lastvalue=value;
		}
		lastValue=lastvalue;
		return lastvalue;
	}
	/// <summary>
	/// stableFloat for positions: a value is measured by its distance from the last output.
	/// </summary>
	public Vector3 stableVector3(Vector3 value)
	{
		if(_stableCheck==0)
		{
			return value;
		}
		saveList.Insert(0, value);
		bool isStable=true;
		Vector3 lastvalue = lastValue == null ? Vector3.zero : (Vector3)lastValue;
		if (saveList.Count > _stableCheck)
		{
			for (int i = 0; i < _stableCheck; i++)
			{
				// Same test as stableFloat, with distances measured as vector magnitudes.
				float oldvalue = (((Vector3)saveList[i])-lastvalue).magnitude;
				float nextValue = (((Vector3)saveList[i+1])-lastvalue).magnitude;
				isStable &= oldvalue / nextValue >= 1;
			}
			lastvalue = isStable ? (Vector3)saveList[_stableCheck] : lastvalue;
			saveList.RemoveRange(_stableCheck,saveList.Count-_stableCheck);
		}
		else
		{
			lastvalue=value;
		}
		lastValue=lastvalue;
		return lastvalue;
	}
	/// <summary>
	/// Wraps each angle beyond ±180 back into that range, e.g. 270 becomes -90 and -270 becomes 90.
	/// </summary>
	private Vector3 correctRotation(Vector3 rot)
	{
		if (Mathf.Abs(rot.x) > 180)
		{
			rot.x = (Mathf.Abs(rot.x) - 360) * Mathf.Sign(rot.x);
		}
		if (Mathf.Abs(rot.y) > 180)
		{
			rot.y = (Mathf.Abs(rot.y) - 360) * Mathf.Sign(rot.y);
		}
		if (Mathf.Abs(rot.z) > 180)
		{
			rot.z = (Mathf.Abs(rot.z) - 360) * Mathf.Sign(rot.z);
		}
		return rot;
	}
}
