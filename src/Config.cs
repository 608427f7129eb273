/*
 * Holds the game's JSON config and locale text, and looks up nested values in them by key path.
 * Each document comes from an encrypted cache file when that file's MD5 matches the expected one;
 * otherwise it is downloaded, decrypted and gunzipped. Loading runs as coroutines wrapped in Job
 * objects. The Load callback parses the JSON, sets the loaded flag and records the hash, and
 * waitForConfigOrExecuteImmediately holds callbacks until that flag is set. Static caches, built
 * by InitBuffs, hold per-class percentage multipliers for our world and the opponent's, and the
 * GetBuffed methods apply them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Ionic.Zlib;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;

/// <summary>
/// Identity is Class, Object and Name only, so two changes to the same field with different Value
/// or OldValue compare equal, for example in List Contains or Remove.
/// </summary>
public class ChangeValue {
	public ChangeValue(string objClass, string obj, string name, int val, int old_value) {
		Class = objClass;
		Object = obj;
		Name = name;
		Value = val;
		OldValue = old_value;
	}

	public string Class { get; private set; }
	public string Object { get; private set; }
	public string Name { get; private set; }
	public int Value { get; set; }
	public int OldValue { get; set; }

	public override bool Equals(object obj) {
		ChangeValue t = obj as ChangeValue;
		if (t == null) {
			return false;
		}

		return Class == t.Class && Object == t.Object && Name == t.Name;
	}

	/// <summary>
	/// XOR of the same three strings that Equals compares, so equal objects hash alike; all three
	/// must be non-null here.
	/// </summary>
	public override int GetHashCode() => Class.GetHashCode() ^ Object.GetHashCode() ^ Name.GetHashCode();

	public bool Equals(ChangeValue other) {
		if (other == null) {
			return false;
		}

		return Class == other.Class && Object == other.Object && Name == other.Name;
	}

	public override string ToString() {
		return string.Format("[ChangeValue: Class={0}, Object={1}, Name={2}, Value={3}, OldValue={4}]", Class, Object, Name, Value, OldValue);
	}
}

public class Changes : List<ChangeValue> {
}

public class Config : MonoSingleton<Config> {
	/// <summary>
	/// Buff multipliers are stored as percentages on this base, so 100 means unchanged.
	/// </summary>
	private const int ONE_HUNDRED_PERCENT = 100;

	private bool _configLoaded;
	private bool _localeLoaded;

	public bool ConfigLoaded {
		get => _configLoaded;
		set => _configLoaded = value;
	}

	public bool LocaleLoaded {
		get => _localeLoaded;
		set => _localeLoaded = value;
	}

	private string _currentLocale;
	public string CurrentLocale => _currentLocale;

	private bool _localeIsReloading;
	public bool LocaleIsReloading => _localeIsReloading;

	public float ConfigDeserializationTime;
	public float TotalDeserializationTime;

	public Dictionary<string, object> config = new Dictionary<string, object>();
	private readonly int _maxFileLoadingAttempts = 10;
	private Dictionary<string, object> _locale = new Dictionary<string, object>();
	public Dictionary<string, List<string>> classToCode = new Dictionary<string, List<string>>();

	/// <summary>
	/// Maps class id to field name to percentage total; a separate copy is kept for the opponent's
	/// world.
	/// </summary>
	private static Dictionary<int, Dictionary<string, int>> _buffedEffectsCache = new Dictionary<int, Dictionary<string, int>>();
	private static Dictionary<int, Dictionary<string, int>> _opponentBuffedEffectsCache = new Dictionary<int, Dictionary<string, int>>();

	private static void ResetBuffCache() {
		_buffedEffectsCache.Clear();
		_opponentBuffedEffectsCache.Clear();
	}

	/// <summary>
	/// Both caches are cleared first, so a call without opponentWorld leaves the opponent cache
	/// empty, and opponent lookups then return unbuffed values.
	/// </summary>
	public static void InitBuffs(Dictionary<string, object> ourWorld, Dictionary<string, object> opponentWorld = null) {
		ResetBuffCache();
		if (ourWorld != null) {
			Dictionary<string, object> buffs = ourWorld.GetValueOrDefault<string, object>("buffs") as Dictionary<string, object>;
			InitBuffCache(buffs, _buffedEffectsCache, ourWorld);
		}

		if (opponentWorld != null) {
			Dictionary<string, object> buffs = opponentWorld.GetValueOrDefault<string, object>("buffs") as Dictionary<string, object>;
			InitBuffCache(buffs, _opponentBuffedEffectsCache, opponentWorld);
		}
	}

	private static void InitBuffCache(Dictionary<string, object> buffs, Dictionary<int, Dictionary<string, int>> buffedEffectsCache, Dictionary<string, object> world) {
		if (buffs == null) {
			return;
		}

		// Buff keys are parsed with int.Parse, so a non-numeric key throws; buffs with no config
		// item are skipped.
		foreach (KeyValuePair<string, object> buff in buffs) {
			Dictionary<string, object> buff_item = LibProcessor.GetConfigItemByCode(int.Parse(buff.Key));
			if (buff_item == null) {
				continue;
			}

			string[] class_ids = buff_item.GetValueOrDefault<string, object>("affect_class") as string[];
			if (class_ids != null) {
				for (int i = 0; i < class_ids.Length; i++) {
					int class_id;
					if (!int.TryParse(class_ids[i].ToString(), out class_id)) {
						continue;
					}

					// The class entry is created even when amp_field is empty; lookups on it then
					// fall back to 100, giving the same result as no entry.
					if (!buffedEffectsCache.ContainsKey(class_id)) {
						buffedEffectsCache.Add(class_id, new Dictionary<string, int>());
					}

					string amp_field = buff_item.GetValueOrDefault<string, object>("amp_field", string.Empty).ToString();
					if (string.IsNullOrEmpty(amp_field)) {
						continue;
					}

					// Each field starts at 100 and every matching buff adds its value: buffs of 20
					// and 15 on the same class and field give 135.
					if (!buffedEffectsCache[class_id].ContainsKey(amp_field)) {
						buffedEffectsCache[class_id].Add(amp_field, ONE_HUNDRED_PERCENT);
					}

					// The amount is read through LibModel while this world is the active one;
					// class_id and amp_field are declared inside the loop, so each lambda captures
					// its own values.
					LibModel.get.ExecuteOnWorld(world, () => { buffedEffectsCache[class_id][amp_field] += LibModel.get.Get("buffs", buff.Key, "value"); });
				}
			}
		}
	}

	/// <summary>
	/// The item value must be a boxed int or the cast throws. With 200 and a total of 135 the
	/// result is 200*135/100 = 270; integer division truncates, so 7 gives 945/100 = 9. Passing
	/// original skips the buff.
	/// </summary>
	public static int GetBuffedValueForItem(int class_id, string key, Dictionary<string, object> item, bool ourWorld = true, int defaultValue = 0, bool original = false) {
		int origil_valuel = (int)item.GetValueOrDefault<string, object>(key, defaultValue);
		Dictionary<int, Dictionary<string, int>> buffCache = ourWorld ? _buffedEffectsCache : _opponentBuffedEffectsCache;
		if (original || !buffCache.ContainsKey(class_id)) {
			return origil_valuel;
		}

		return origil_valuel * buffCache[class_id].GetValueOrDefault<string, int>(key, ONE_HUNDRED_PERCENT) / ONE_HUNDRED_PERCENT;
	}

	/// <summary>
	/// Same percentage scaling as GetBuffedValueForItem, applied to a value the caller already has.
	/// </summary>
	public static int GetBuffedValueOfVal(int val, int class_id, string key, bool ourWorld = true) {
		Dictionary<int, Dictionary<string, int>> buffCache = ourWorld ? _buffedEffectsCache : _opponentBuffedEffectsCache;
		if (!buffCache.ContainsKey(class_id)) {
			return val;
		}

		return val * buffCache[class_id].GetValueOrDefault<string, int>(key, ONE_HUNDRED_PERCENT) / ONE_HUNDRED_PERCENT;
	}

	/// <summary>
	/// config["configs"] is read outside GetValue's try, so calling this before a config with that
	/// section has loaded throws KeyNotFoundException.
	/// </summary>
	public T Value<T>(params string[] args) where T : class {
		return GetValue<T>(config["configs"] as Dictionary<string, object>, args);
	}

	public T Locale<T>(params string[] args) where T : class {
		return GetValue<T>(_locale, args);
	}

	/// <summary>
	/// Every key but the last must lead to a nested dictionary. A missing key or a non-dictionary
	/// returns null, and a last value of the wrong type also gives null through as. At least one
	/// key is needed: an empty args array fails on the last-key check, is logged in the catch, and
	/// returns null.
	/// </summary>
	private T GetValue<T>(Dictionary<string, object> source, params string[] args) where T : class {
		try {
			for (int i = 0; i < args.Length - 1; i++) {
				if (!source.ContainsKey(args[i])) {
					return null;
				}

				source = source[args[i]] as Dictionary<string, object>;
				if (source == null) {
					return null;
				}
			}

			if (!source.ContainsKey(args[args.Length - 1])) {
				return null;
			}

			return (args.Length > 0 ? source[args[args.Length - 1]] : source) as T;
		} catch (Exception e) {
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < args.Length; i++) {
				sb.Append(args[i]);
				sb.Append(" ");
			}

			fxLog.Error(this, string.Format("Tried to find keys {0}", sb.ToString()));
			fxLog.Error(e);
		}

		return null;
	}

	/// <summary>
	/// classToCode is rebuilt from four sections after parsing, and the flag is set last, so
	/// waiting callbacks always see the filled map.
	/// </summary>
	public void LoadFromJSON(string configJson) {
		fxLog.Debug(this, "==> LoadFromJSON");

		classToCode.Clear();
		config = JsonReader.Deserialize<Dictionary<string, object>>(configJson);
		MapClassToCodes("items");
		MapClassToCodes("units");
		MapClassToCodes("heroes");
		MapClassToCodes("heroes_perks");
		_configLoaded = true;
	}

	/// <summary>
	/// Only the flags are cleared; config and locale data stay in memory.
	/// </summary>
	internal void ResetLoadedFlags() {
		ConfigLoaded = false;
		LocaleLoaded = false;
	}

	private void KillLoadMainConfigJob() {
		JobHelper.kill_job(_loadMainConfigJob);
	}

	private Job _loadMainConfigJob;

	/// <summary>
	/// Any running config job is killed first so only one load writes config. The outer stopwatch
	/// measures download and parse together, while ConfigDeserializationTime covers parsing alone.
	/// The coroutine yields each frame until the job ends.
	/// </summary>
	public IEnumerator LoadMainConfig(string server_url, string url, string md5) {
		_configLoaded = false;
		classToCode.Clear();

		string configFilename = Application.persistentDataPath + "/cached_config_v4.json";

		System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch();
		watch.Start();
		KillLoadMainConfigJob();

		_loadMainConfigJob = new Job(
			Load(server_url + url, md5, configFilename, (configJson, loaded_md5) => {
				fxLog.Debug(this, "Loaded main config with md5: " + loaded_md5);
				if (!string.IsNullOrEmpty(configJson)) {
					System.Diagnostics.Stopwatch watch1 = new System.Diagnostics.Stopwatch();
					watch1.Start();
					LoadFromJSON(configJson);
					watch1.Stop();

					ConfigDeserializationTime = watch1.ElapsedMilliseconds;
				} else {
					fxLog.Error(this, "CAN'T LOAD CONFIG!");
					// Thrown inside the callback, so ConfigHash and the timings are not updated
					// for a failed load.
					throw new Exception("Configs was not loaded!");
				}

				ConfigHash = loaded_md5;

				watch.Stop();
				TotalDeserializationTime = watch.ElapsedMilliseconds;
			})
		);

		while (_loadMainConfigJob.running) {
			yield return null;
		}
	}

	private void KillLoadLocaleJob() {
		JobHelper.kill_job(_loadLocaleJob);
	}

	public void KillLoadConfigAndLocaleJobs() {
		KillLoadMainConfigJob();
		KillLoadLocaleJob();
	}

	private Job _loadLocaleJob;

	/// <summary>
	/// The user locale is mapped through the config's locales_map, falling back to "en", so the
	/// main config must be loaded first. locale_files must hold a url and an md5 for the chosen
	/// code, or this throws. _localeIsReloading stays true until the download callback runs.
	/// </summary>
	public IEnumerator LoadCurrentLocale(string server_url, string user_locale, Dictionary<string, Dictionary<string, string>> locale_files, Action<bool> localeLoadedCallback = null) {
		_localeIsReloading = true;

		_currentLocale = Value<Dictionary<string, object>>("locales_map").GetValueOrDefault<string, object>(user_locale, "en").ToString();
		if (_currentLocale == null) {
			fxLog.Warn(this, "Can't find locale, forcing en");
			_currentLocale = "en";
		}

		L10N.Localization = _currentLocale.ToUpper();

		if (!locale_files.ContainsKey(_currentLocale)) {
			_localeIsReloading = false;
			fxLog.Error(this, "CAN'T FIND LOCALE: " + _currentLocale);
			throw new Exception("No locales are provided!");
		}

		fxLog.Info(this, "Loading locale: " + _currentLocale);

		try {
			fxLog.Debug(this, "Locale data: " + LogUtils.ToPrettyString(locale_files[_currentLocale]));
		} catch (Exception ex) {
			fxLog.Error(ex);
		}

		string localeFileName = Application.persistentDataPath + "/" + _currentLocale + "_v4.json";

		KillLoadLocaleJob();

		_loadLocaleJob = new Job(
			Load(server_url + locale_files[_currentLocale]["url"].ToString(), locale_files[_currentLocale]["md5"].ToString(), localeFileName, (localJson, loaded_md5) => {
				_localeIsReloading = false;
				fxLog.Debug(this, "Loaded local with md5: " + loaded_md5);
				if (!string.IsNullOrEmpty(localJson)) {
					LoadLocaleFromJSON(localJson);
					if (localeLoadedCallback != null) {
						localeLoadedCallback(true);
					}
				} else {
					fxLog.Error(this, "CAN'T LOAD LOCALE: " + _currentLocale);
					if (localeLoadedCallback != null) {
						localeLoadedCallback(false);
					}

					throw new Exception("No locales are loaded!");
				}

				LocaleHash = loaded_md5;
			})
		);

		while (_loadLocaleJob.running) {
			yield return null;
		}
	}

	/// <summary>
	/// Replaces the whole locale dictionary; Locale lookups read it directly.
	/// </summary>
	public void LoadLocaleFromJSON(string configJson) {
		_locale = JsonReader.Deserialize<Dictionary<string, object>>(configJson);
		_localeLoaded = true;
	}

	/// <summary>
	/// The cached bytes are gunzipped and passed on with the expected md5, matching the arguments a
	/// fresh download gives the postprocessor.
	/// </summary>
	public void LoadFromDisc(string fileName, string md5, Action<string, string> postprocessor) {
		EncryptedFile.LoadData(fileName, data => {
			fxLog.Debug(this, "Load cached data: " + fileName);
			postprocessor(GZipStream.UncompressString(data), md5);
		});
	}

	/// <summary>
	/// The cache is used only when the file's MD5 equals the expected md5. If reading it throws,
	/// the code falls back to downloading.
	/// </summary>
	public IEnumerator Load(string url, string md5, string configFilename, Action<string, string> postprocessor) {
		string current_config_md5 = string.Empty;
		current_config_md5 = FileUtil.GetMD5HashFromFile(configFilename);

		fxLog.Debug(this, string.Format("Checking config md5: {0} == {1}", md5, current_config_md5));

		bool loaded_from_disk = false;
		if (current_config_md5 == md5) {
			try {
				LoadFromDisc(configFilename, current_config_md5, postprocessor);
				loaded_from_disk = true;
			} catch (Exception err) {
				fxLog.Error(err);
			}
		}

		if (!loaded_from_disk) {
			fxLog.Debug(this, "Load config from WWW");
			int fails_count = 0;
			string configJson = string.Empty;

			WWW www;
			// Retries up to _maxFileLoadingAttempts times with no delay, so 10 attempts can all
			// fail within a few frames.
			do {
				fails_count++;
				www = new WWW(url);
				yield return www;

				if (!string.IsNullOrEmpty(www.error)) {
					fxLog.Warn(this, www.error);
				}
			} while (!string.IsNullOrEmpty(www.error) && fails_count < _maxFileLoadingAttempts);

			if (string.IsNullOrEmpty(www.error)) {
				bool decoding = true;

				byte[] config_bytes = null;

				config_bytes = www.bytes;

				// Decryption waits until ProtocolCipher is ready, and the decoding flag is polled
				// each frame until its callback has produced the JSON.
				ProtocolCipher.get.waitForProtocolOrExecuteImmediately(() => {
					ProtocolCipher.get.Decrypt(www.bytes, result => {
						configJson = GZipStream.UncompressString(result);
						decoding = false;
					});
				});

				while (decoding) {
					yield return null;
				}

				// Stores the bytes as downloaded, not the decompressed JSON, so the next MD5 check
				// compares against this file.
				EncryptedFile.SaveDataInHiddenFile(configFilename, config_bytes);

				postprocessor(configJson, md5);
			} else {
				// The postprocessor is not called on failure, so ConfigLoaded stays false and
				// callbacks queued by waitForConfigOrExecuteImmediately keep waiting.
				fxLog.Error(this, "ERROR loading config");
			}
		}
	}

	/// <summary>
	/// Inverts each entry's classes list. An items entry "101" with classes ["sword","melee"] adds
	/// "101" to both classToCode["sword"] and classToCode["melee"]. Codes from later sections are
	/// appended to the same lists.
	/// </summary>
	private void MapClassToCodes(string section) {
		Dictionary<string, object> root;
		if ((root = config["configs"] as Dictionary<string, object>) == null || !root.ContainsKey(section)) {
			return;
		}

		Dictionary<string, object> rootSection = root[section] as Dictionary<string, object>;

		if (rootSection != null) {
			foreach (KeyValuePair<string, object> kvp in rootSection) {
				string configCode = kvp.Key;
				Dictionary<string, object> configValue;

				if ((configValue = rootSection[kvp.Key] as Dictionary<string, object>) != null && configValue.ContainsKey("classes")) {
					string[] codeClasses;

					if ((codeClasses = configValue["classes"] as string[]) != null) {
						foreach (string answerClass in codeClasses) {
							if (!classToCode.ContainsKey(answerClass)) {
								classToCode.Add(answerClass, new List<string>());
							}

							classToCode[answerClass].Add(configCode);
						}
					}
				}
			}
		}
	}

	private IEnumerator waitForConfigLoading(Action cb) {
		while (!_configLoaded) {
			yield return null;
		}

		cb();
	}

	/// <summary>
	/// Runs cb at once if the config is loaded, otherwise starts a coroutine that polls the flag
	/// each frame.
	/// </summary>
	public void waitForConfigOrExecuteImmediately(Action cb) {
		if (_configLoaded) {
			cb();
		} else {
			StartCoroutine(waitForConfigLoading(cb));
		}
	}

	/// <summary>
	/// Set to the md5 that was passed to the loader, not to a hash computed from the data.
	/// </summary>
	public string ConfigHash { get; set; }

	public string LocaleHash { get; set; }
}
