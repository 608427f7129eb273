using System;
using System.Collections;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;

/// <summary>
/// The players' and squads' tops, fetched from the game server and kept for TopTool: TopPlayers (the top list,
/// and the excerpt around the player when they are below it) and TopSquads (the squad challenge's top).
/// </summary>
public class TopHelper : MonoSingleton<TopHelper>
{
	// Server routes of the two tops, named as the other routes are (/bind_friends, /send_social_status).
	const string TOP_ROUTE = "/top";
	const string SQUADS_TOP_ROUTE = "/squads_top";

	public class SquadInfo
	{
		public string name;
		public SyncData.Badge badge;
	}

	public class TopResponse
	{
		public class TopData
		{
			public string uid;
			public string name;
			public int lvl;
			public int fame;
			public int old_fame;
			public int place;
			public int old_place;
			public int squad_id;
		}

		public TopData[] top100;
		public TopData[] top_excerpt;
		/// <summary>
		/// Names and badges of the listed players' squads, keyed by squad id.
		/// </summary>
		public Dictionary<string, SquadInfo> squads;
	}

	public class TopSquadsResponse
	{
		public class TopData
		{
			public int squad_id;
			public int members_count;
			public int total_fame;
			public int place;
			public int old_place;
		}

		public TopData[] top500;
		public Dictionary<string, SquadInfo> squads;
		/// <summary>
		/// Start of the current squad challenge, in server time (milliseconds).
		/// </summary>
		public long started_at;
		public int squad_challenge_total_time;
		/// <summary>
		/// Seconds since the challenge started; TopTool updates it from the server time.
		/// </summary>
		public int squad_challenge_current_time;
	}

	public TopResponse TopPlayers;
	public TopSquadsResponse TopSquads;

	/// <summary>
	/// Fetches the players' top into TopPlayers, then calls cb; on failure TopPlayers keeps what it had.
	/// </summary>
	public void GetTop(Action cb)
	{
		Job.make(Fetch<TopResponse>(TOP_ROUTE, response => TopPlayers = response, cb), true);
	}

	/// <summary>
	/// Fetches the squads' top into TopSquads, then calls cb; on failure TopSquads keeps what it had.
	/// </summary>
	public void GetSquadsTop(Action cb)
	{
		Job.make(Fetch<TopSquadsResponse>(SQUADS_TOP_ROUTE, response => TopSquads = response, cb), true);
	}

	/// <summary>
	/// Fetches the squads' top after delaySeconds, so that it is at hand when the top is opened without
	/// weighing on the start.
	/// </summary>
	public IEnumerator SquadTopPreloader(int delaySeconds)
	{
		yield return new WaitForSeconds(delaySeconds);
		yield return StartCoroutine(Fetch<TopSquadsResponse>(SQUADS_TOP_ROUTE, response => TopSquads = response, null));
	}

	/// <summary>
	/// Estimated place of a player with this fame, from the places and fames of the listed players: between
	/// two listed fames the place is interpolated, and below the last one it continues at the list's average
	/// places per fame point. -1 when there is no list.
	/// </summary>
	public int EvaluatePlaceOnTopCurve(int fame)
	{
		List<TopResponse.TopData> points = new List<TopResponse.TopData>();
		if (TopPlayers != null)
		{
			if (TopPlayers.top100 != null)
			{
				points.AddRange(TopPlayers.top100);
			}
			if (TopPlayers.top_excerpt != null)
			{
				points.AddRange(TopPlayers.top_excerpt);
			}
		}
		if (points.Count == 0)
		{
			return -1;
		}

		points.Sort((a, b) => a.place.CompareTo(b.place));

		TopResponse.TopData first = points[0];
		if (fame >= first.fame)
		{
			return first.place;
		}

		for (int i = 1; i < points.Count; i++)
		{
			TopResponse.TopData upper = points[i - 1];
			TopResponse.TopData lower = points[i];
			if (fame >= lower.fame)
			{
				if (upper.fame == lower.fame)
				{
					return lower.place;
				}
				float t = (float)(upper.fame - fame) / (upper.fame - lower.fame);
				return Mathf.RoundToInt(Mathf.Lerp(upper.place, lower.place, t));
			}
		}

		TopResponse.TopData last = points[points.Count - 1];
		float placesPerFame = first.fame > last.fame ? (float)(last.place - first.place) / (first.fame - last.fame) : 1f;
		return last.place + Mathf.Max(1, Mathf.RoundToInt((last.fame - fame) * placesPerFame));
	}

	IEnumerator Fetch<T>(string route, Action<T> store, Action cb) where T : class
	{
		string json = JsonWriter.Serialize(new Dictionary<string, object> { { "uid", MonoSingleton<UserInfo>.get.uniqueIdentifier } });

		yield return StartCoroutine(MonoSingleton<SyncQueue>.get.requestRoute(
			route,
			json,
			delegate(string response_error, string response_text) {
				if (!string.IsNullOrEmpty(response_error))
				{
					fxLog.Error(this, "Error while loading " + route + ": " + response_error);
					return;
				}

				try
				{
					T response = JsonReader.Deserialize<T>(response_text);
					if (response != null)
					{
						store(response);
					}
				}
				catch (Exception e)
				{
					fxLog.Error(this, "Bad response of " + route + ": " + e.Message);
				}
			}));

		if (cb != null)
		{
			cb();
		}
	}
}
