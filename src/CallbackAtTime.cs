/*
 * Stores a callback and animation id until Time.time reaches creation time plus the delay; IsReady
 * polls, and Execute passes the id.
 */
using System;
using UnityEngine;

public class CallbackAtTime
{
	public float callTime;
	private System.Action<string> callback;
	private string animId;
	
	public CallbackAtTime(System.Action<string> callback, float delay, string animId)
	{
		this.callback = callback;
		this.callTime = Time.time + delay;
		this.animId = animId;
	}
	
	public bool IsReady()
	{
		return (Time.time >= this.callTime);
	}

	internal void Execute()
	{
		this.callback(this.animId);
	}
}
