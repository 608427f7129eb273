/*
 * Plain data for a push notification: delivery time, texts, category, payload, counter, sound and
 * flags, with one_time_push on by default and ToString for log output.
 */
using System;
using UnityEngine;

public class PushMessage
{
	public DateTime time_at;

	public string title;

	public string subtitle;

	public string body;

	public string category;

	public string data;

    public int pushes_counter;

    public string sound;

	public bool one_time_push = true;
	
	public bool tile;

	public override string ToString()
	{
		return "<Push> at: " + time_at + ", title: " + title + ", subtitle: " + subtitle + ", body " + body + ", data: " + data+ ", counter: " + pushes_counter+", sound: "+sound+", category: "+category+", tile : " + tile;
	}
}
