// Stand-in for Cinema Director (namespace CinemaDirector): a cutscene keeps its play state over its duration; track groups, tracks and items are its child components.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace CinemaDirector
{
	public enum CutsceneItemGenre
	{
		ActorItem
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class CutsceneItemAttribute : Attribute
	{
		public readonly string Category;
		public readonly string Label;
		public readonly CutsceneItemGenre[] Genres;

		public CutsceneItemAttribute(string category, string label, params CutsceneItemGenre[] genres)
		{
			Category = category;
			Label = label;
			Genres = genres;
		}
	}

	/// <summary>
	/// Plays for Duration seconds (scaled time, or unscaled when unscaledDeltaTime is set), then
	/// stops. Nothing on the timeline is evaluated.
	/// </summary>
	public class Cutscene : MonoBehaviour
	{
		public enum CutsceneState
		{
			Inactive,
			Playing
		}

		public float Duration = 30f;
		public bool CanOptimize = true;
		public bool unscaledDeltaTime;

		private CutsceneState state = CutsceneState.Inactive;
		private float runningTime;

		public CutsceneState State
		{
			get { return state; }
		}

		public TrackGroup[] TrackGroups
		{
			get { return GetComponentsInChildren<TrackGroup>(true); }
		}

		public IEnumerator CacheGroups()
		{
			yield break;
		}

		public void Play()
		{
			if (state == CutsceneState.Inactive)
			{
				runningTime = 0f;
			}
			state = CutsceneState.Playing;
		}

		/// <summary>
		/// Jumps to the end and stops.
		/// </summary>
		public void Skip()
		{
			runningTime = Duration;
			state = CutsceneState.Inactive;
		}

		private void Update()
		{
			if (state != CutsceneState.Playing)
			{
				return;
			}
			runningTime += unscaledDeltaTime ? Time.unscaledDeltaTime : Time.deltaTime;
			if (runningTime >= Duration)
			{
				runningTime = Duration;
				state = CutsceneState.Inactive;
			}
		}
	}

	public class TrackGroup : MonoBehaviour
	{
		public TimelineTrack[] GetTracks()
		{
			return GetComponentsInChildren<TimelineTrack>(true);
		}
	}

	public class ActorTrackGroup : TrackGroup
	{
		public Transform Actor;
	}

	public class MultiActorTrackGroup : TrackGroup
	{
		public List<Transform> Actors = new List<Transform>();
	}

	public class DirectorGroup : TrackGroup
	{
	}

	public class TimelineTrack : MonoBehaviour
	{
		public TimelineItem[] GetTimelineItems()
		{
			return GetComponentsInChildren<TimelineItem>(true);
		}
	}

	public class ShotTrack : TimelineTrack
	{
	}

	public class TimelineItem : MonoBehaviour
	{
	}

	public class CinemaShot : TimelineItem
	{
		public Camera shotCamera;
	}

	public abstract class CinemaActorEvent : TimelineItem
	{
		public abstract void Trigger(GameObject Actor);
	}
}
