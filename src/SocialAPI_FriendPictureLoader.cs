/*
 * Picks one entry per friend uid and serves friend pictures from an in-memory pool, downloading
 * the ones it lacks. UpdateFriendPic looks up the friend in the deduplicated list and returns a
 * pooled texture straight away when there is one. Otherwise a Job runs LoadAndSetPic, which waits
 * on GetFriendPic and pools any non-null result before calling back. Every callback gets the
 * requested uid along with the texture, which may be null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class FriendsListExtensions {
	/// <summary>
	/// Only bound friends are grouped by uid. A duplicated uid keeps its Facebook entry if it has a
	/// pic_url, else its Game Center entry, else its Facebook entry. For example, an fb entry
	/// without pic_url plus a gc entry resolves to the gc one.
	/// </summary>
	public static List<SocialAPI.Friend> Unique(this List<SocialAPI.Friend> friends) {
	var byUid = new Dictionary<string, List<SocialAPI.Friend>>();
		var unique = new List<SocialAPI.Friend>();

		foreach (var friend in friends.FindAll(f => f.is_binded())) {
			if (!byUid.ContainsKey(friend.uid)) {
				byUid.Add(friend.uid, new List<SocialAPI.Friend>());
			}
			byUid[friend.uid].Add(friend);
		}

		foreach (var kvp in byUid) {
			if (kvp.Value.Count == 1) {
				unique.Add(kvp.Value[0]);
			}
			else {
				var fbFriend = kvp.Value.Find(f => !String.IsNullOrEmpty(f.fb_id));
				var gcFriend = kvp.Value.Find(f => !String.IsNullOrEmpty(f.gc_id));

				if (fbFriend != null && !String.IsNullOrEmpty(fbFriend.pic_url)) {
					unique.Add(fbFriend);
				}
				else if (gcFriend != null) {
					unique.Add(gcFriend);
				}
				else if (fbFriend != null) {
					unique.Add(fbFriend);
				}
			}
		}

		return unique;
	}
}

/// <summary>
/// Helps to download friends photos and store them in pool
/// on try to download texture - we will check if missing, and add it to download queue
/// therefore - texture will be downloaded only once (except cases of pool clear)
/// </summary>
public class SocialAPI_FriendPictureLoader : MonoSingleton<SocialAPI_FriendPictureLoader> {
	Dictionary<string, Texture2D> _texturesPool = new Dictionary<string, Texture2D>();

	public void UpdateFriendPic(string friendUid,
								int pic_width, int pic_height,
								Action<Texture2D, string> cb) {
		GetFromPoolOrDownloadFriendPhoto(friendUid,
			pic_width, pic_height, cb);
	}

  // process friend info
  private void GetFromPoolOrDownloadFriendPhoto(string friendUid, int pic_width, int pic_height, System.Action<Texture2D, string> cb) {
    // no info
    if (_texturesPool == null || string.IsNullOrEmpty(friendUid)) {
      cb(null, friendUid);
      return;
    }

    // find friend
    var friend = SocialAPI.get.friends.Unique().Find(f => f.uid == friendUid);
    if (friend == null)
    // no friend
    {
      cb(null, friendUid);
      return;
    }

    // find pic in pool
    var texture = _texturesPool.GetValueOrDefault(friend.ident);
    if (texture != null)
    // pic exists in pool
    {
      cb(texture, friendUid);
      return;
    }

    // load it
    Job.make(LoadAndSetPic(friend,
                    pic_width,
                    pic_height,
                    res => {
                      // Null results are not pooled, so a failed load is tried again on the next
                      // request.
                      if (res != null) {
                        _texturesPool[friend.ident] = res;
                      }
                      cb(res, friendUid);
                    }));
  }

  IEnumerator LoadAndSetPic(SocialAPI.Friend friend,
                                  int pic_width, int pic_height,
                                  Action<Texture2D> cb) {
    // When GetFriendPic calls back synchronously, with pic_texture or null, the flag is cleared
    // before the loop and the coroutine ends at once.
    var loading = true;

    // start load
    GetFriendPic(friend, pic_width, pic_height, tex => {
      loading = false;
      if (cb != null) {
        cb(tex);
      }
    });

    // wait load
    while (loading) {
      yield return null;
    }
  }

  void GetFriendPic(SocialAPI.Friend friend, int width, int height, System.Action<Texture2D> cb) {
    // pic has Texture
    if (friend.pic_texture != null) {
      cb(friend.pic_texture);
      return;
    }

    // has url
    if (!string.IsNullOrEmpty(friend.pic_url)) {
      TextureDownloadManager.DownloadElement dEl = new TextureDownloadManager.DownloadElement();
      dEl.url = friend.pic_url;
      dEl.newWidth = width;
      dEl.newHeight = height;
      TextureDownloadManager.get.Load(dEl, cb);
      return;
    }

    // no info
    cb(null);
  }

  /// <summary>
  /// The pooled textures are copied to a list before they are destroyed. After the clear, every
  /// picture is loaded again.
  /// </summary>
  void DestroyAllPoolTextures() {
    var textures = _texturesPool.Values.ToList();
    for (var i = 0; i < textures.Count; i++) {
      var texture = textures[i];
      if (texture != null) {
        Destroy(textures[i]);
      }
    }

    _texturesPool.Clear();
  }

  void OnApplicationPause(bool pause) {
  }
}
