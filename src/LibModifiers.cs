using System;
using System.Collections.Generic;


/// <summary>
/// Derives from ClassSingleton, the same base through which this code reaches LibModel and
/// LibProcessor with .get. Apart from Callback the handlers keep no state of their own, so every
/// result lives in LibModel, in cmd or in the returned dictionary.
/// </summary>
public class LibModifiers : ClassSingleton<LibModifiers>
{
    /// <summary>
    /// Invoked by PingCallback after each Call whose handler returned without throwing, unless
    /// LibModel is in DryMode; when it is null, nothing is notified.
    /// </summary>
    public Action      Callback;

    public LibModifiers()
    {
    }

    public Dictionary<string, object> ExecuteModifier(Dictionary<string, object> modifier, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        // Filled from the "modifier" entry. That entry is still copied into params_ like any
        // other, so handlers that copy all parameters, such as save_params_to_cmd, also see it.
        string method = string.Empty;
        Dictionary<string, object> params_ = new Dictionary<string, object>();

        if (modifier == null)
        {
            fxLog.Error(this, "Modifier is blank");
        }

        // Entries are handled in the dictionary's enumeration order, which decides which entries
        // are already resolved when the "if" check inside the loop stops it.
        foreach (KeyValuePair<string, object> pair_0 in modifier)
        {
            if (pair_0.Key == "modifier")
            {
                method = pair_0.Value.ToString();
            }

            // The string form is used only to look for a prefix character; values without a
            // recognised prefix keep their original object further down.
            string     str = pair_0.Value.ToString();
            object     obj = null;

            // An empty value is kept as given, and testing it here also stops str[0] below from
            // indexing an empty string.
            if (string.IsNullOrEmpty(str) == true)
            {
                obj = pair_0.Value;
            }
            else if (str[0] == '$')
            {
                // The prefix is stripped, so "$damage" looks up "damage".
                string key = str.Substring(1);

                if (item.ContainsKey(key) == true)
                {
                    // Collections from item are passed through as objects so list-based handlers
                    // such as array_value or get_array_sum receive the list itself. A string is
                    // also IEnumerable, so a string stored in item takes this branch too and is
                    // passed without buffs; only non-string scalars reach get_buffed_value.
                    if (item[key] is System.Collections.IEnumerable)
                    {
                        obj = item[key];
                    }
                    else
                    {
                        // Example: item["damage"] = 40 with a summed buff of 25 for "damage" gives
                        // amp 125 and floor(125 * 40 / 100) = 50, so the parameter becomes "50".
                        str = get_buffed_value(item[key], key, item).ToString();
                    }
                }
                else
                {
                    // A missing item key resolves to "0", so an "if" that points at an absent key
                    // makes the modifier skip, and arithmetic handlers see zero.
                    str = "0";
                }
            }
            else if (str[0] == '@')
            {
                string key_1 = str.Substring(1);

                // Reads values that earlier modifiers in the same chain stored in cmd, which is
                // how results of handlers such as read_config or add_param are passed forward.
                if (cmd.ContainsKey(key_1) == true)
                {
                    if (cmd[key_1] is System.Collections.IEnumerable)
                    {
                        obj = cmd[key_1];
                    }
                    else
                    {
                        str = cmd[key_1].ToString();
                    }
                }
                else
                {
                    // As with '$', an absent cmd key resolves to "0".
                    str = "0";
                }
            }
            else if (str[0] == '#')
            {
                // Requires cmd["object_id"]. "#state" becomes the string form of the "state" field
                // of that map object, as returned by LibModel.Get.
                str = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), str.Substring(1)).ToString();
            }
            else
            {
                // Unprefixed values keep their original type, so numbers, booleans and lists from
                // config reach the handler unconverted, whereas '$', '@' and '#' scalars arrive as
                // strings.
                obj = pair_0.Value;
            }

            // A resolved object takes precedence. Otherwise the possibly rewritten string is
            // stored, so one key never gets both forms.
            if (obj != null)
            {
                params_.Add(pair_0.Key, obj);
            }
            else
            {
                params_.Add(pair_0.Key, str);
            }

            // Once "if" parses as integer 0, the remaining entries are not resolved at all and the
            // check after the loop drops the modifier. Lookups for entries that come after the
            // guard in enumeration order are therefore never made.
            if (params_.ContainsKey("if") == true)
            {
                int conditionVal;

                if (int.TryParse(params_["if"].ToString(), out conditionVal) == true)
                {
                    if (conditionVal == 0)
                    { /*failed condition*/
                        break;
                    }
                }
            }
        }

        // The final guard: integer 0 or boolean false skips the modifier, and any other value runs
        // it, including strings that parse as neither. Example: "@ok" with cmd["ok"] = false
        // resolves to "False", bool.TryParse gives false, and null is returned, so execute_action
        // moves on to the next modifier.
        if (params_.ContainsKey("if") == true)
        {
            int  conditionVal;
            bool conditionBool;

            if (int.TryParse(params_["if"].ToString(), out conditionVal) == true)
            {
                if (conditionVal == 0)
                {
                    return null;
                }
            }
            else if (bool.TryParse(params_["if"].ToString(), out conditionBool) == true)
            {
                if (conditionBool == false)
                {
                    return null;
                }
            }
        }

        return Call(method, params_, cmd, item);
    }

    /// <summary>
    /// Applies the percentage buff for key to a numeric value. Collections and values that do not
    /// parse as int are returned unchanged, so text and lists pass through read_config and
    /// ExecuteModifier untouched. The result is a floored int.
    /// </summary>
    public object get_buffed_value(object val, string key, Dictionary<string, object> item)
    {
        int intVal = 0;

        if (val is System.Collections.IEnumerable || int.TryParse(val.ToString(), out intVal) == false)
        {
            return val;
        }

        // class_id comes from the passed dictionary. When it is absent, the empty string matches
        // no class list, so only buffs without an affect_class restriction count.
        string class_id = DictionaryUtils.GetValueOrDefault<string, object>(item, "class_id", string.Empty).ToString();
        double amp = get_buff_amp(key, class_id);

        // ConfigConstants.buffs_round picks the order of operations. 1 multiplies before dividing;
        // any other value divides amp by 100 first. They agree when amp / 100.0 is exact in
        // binary, as with amp 125 and value 40, where both give 50; otherwise the floor can differ
        // by one.
        if (ConfigConstants.buffs_round == 1)
        {
            return (int)Math.Floor(amp * intVal / 100.0);
        }

        return (int)Math.Floor(amp / 100.0 * intVal);
    }

    /// <summary>
    /// Converts the summed buff into a percentage of the base value. Example: buffs summing to 25
    /// give 125, and no buffs give 100, which leaves the value as it is.
    /// </summary>
    public double get_buff_amp(string key, string class_id)
    {
        double buff = get_buff(key, class_id);

        return buff + 100.0;
    }

    /// <summary>
    /// Sums the "value" field of every active buff in world["buffs"] whose config has amp_field
    /// equal to key and whose affect_class, when non-empty, contains class_id. Returns 0 when the
    /// world has no buffs section. Example: two matching buffs of 10 and 15 for "damage" give 25.
    /// </summary>
    public int get_buff(string key, string class_id)
    {
        int buff = 0;
        Dictionary<string, object> buffs = DictionaryUtils.GetValueOrDefault<string, object>(ClassSingleton<LibModel>.get.world, "buffs", null) as Dictionary<string, object>;

        if (buffs == null)
        {
            return buff;
        }

        foreach (KeyValuePair<string, object> pair in buffs)
        {
            // Keys of world["buffs"] are config item codes. A key that is not an integer makes
            // int.Parse throw, and a code with no config entry is skipped.
            Dictionary<string, object> config_buff = LibProcessor.GetConfigItemByCode(int.Parse(pair.Key));

            if (config_buff == null)
            {
                continue;
            }

            // Only a string[] counts as a class list. Any other type yields null through the
            // as-cast, and then the buff applies to every class, as an empty list does.
            string[] affect_class = DictionaryUtils.GetValueOrDefault<string, object>(config_buff, "affect_class", null) as string[];

            if (affect_class != null)
            {
                if (affect_class.Length > 0)
                {
                    if (Array.IndexOf(affect_class, class_id) == -1)
                    {
                        continue;
                    }
                }
            }

            string amp_field = DictionaryUtils.GetValueOrDefault<string, object>(config_buff, "amp_field", string.Empty).ToString();

            // A buff without amp_field never counts toward any key.
            if (string.IsNullOrEmpty(amp_field))
            {
                continue;
            }

            if (amp_field == key)
            {
                // The amount is read from the live model under buffs/<code>/value, not from the
                // buff's config entry.
                buff += ClassSingleton<LibModel>.get.Get("buffs", pair.Key, "value");
            }
        }
        return buff;
    }

    /// <summary>
    /// Notifies the Callback subscriber after a modifier has run, but only outside DryMode.
    /// </summary>
    public void PingCallback()
    {
        if(ClassSingleton<LibModel>.get.DryMode == false)
        {
            if(Callback != null)
            {
                Callback();
            }
        }
    }

    /// <summary>
    /// Wraps ModifiersCaller.Call. Any exception is logged with the method name and turned into a
    /// non-null result, so a failing modifier also stops an execute_action chain. Callback fires
    /// only when the handler returned without throwing, whatever its result.
    /// </summary>
    public Dictionary<string, object> Call(string method, Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        try
        {
            Dictionary<string, object> ret = ModifiersCaller.Call(method, params_, cmd, item);
            PingCallback();
            
            return ret;
        }
        catch (Exception e)
        {
            fxLog.Error(e);
            fxLog.Error(this, "method:" + method);

            Dictionary<string, object> exceptionResult = new Dictionary<string, object>();
            // The key is the literal "exception:", colon included, and no "code" entry is set in
            // this result.
            exceptionResult.Add("exception:", e.Message);

            return exceptionResult;
        }
    }
    
    /// <summary>
    /// Creates a map object under params_["id"] unless that id already has a non-zero code, in
    /// which case map_id_already_exists is returned with the id. remove_object zeroes all fields,
    /// code included, so an id removed that way can be added again.
    /// </summary>
    public Dictionary<string, object> add_object(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        if (ClassSingleton<LibModel>.get.Get("map", params_["id"].ToString(), "code") != 0)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();

            result.Add("code", "map_id_already_exists");
            result.Add("id", params_["id"]);

            return result;
        }

        // code, state, x and y must all parse as int. Fields are written in this order, so a parse
        // failure partway leaves the earlier fields already set.
        ClassSingleton<LibModel>.get.Set("map", params_["id"].ToString(), "code", int.Parse(params_["code"].ToString()));
        ClassSingleton<LibModel>.get.Set("map", params_["id"].ToString(), "state", int.Parse(params_["state"].ToString()));
        ClassSingleton<LibModel>.get.Set("map", params_["id"].ToString(), "x", int.Parse(params_["x"].ToString()));
        ClassSingleton<LibModel>.get.Set("map", params_["id"].ToString(), "y", int.Parse(params_["y"].ToString()));
        
        return null;
    }

    /// <summary>
    /// Missing p1, p2 or p3 are passed as empty strings, so a modifier can name a shallower path by
    /// leaving the deeper parts out.
    /// </summary>
    public Dictionary<string, object> remove_key(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        ClassSingleton<LibModel>.get.RemoveKey(DictionaryUtils.GetValueOrDefault<string, object>(params_, "p1", string.Empty).ToString(), DictionaryUtils.GetValueOrDefault<string, object>(params_, "p2", string.Empty).ToString(), DictionaryUtils.GetValueOrDefault<string, object>(params_, "p3", string.Empty).ToString(), true);

        return null;
    }

    /// <summary>
    /// Stores the raw summed buff, not the 100-based amp, and always under the fixed cmd key "buff"
    /// rather than a caller-given name.
    /// </summary>
    public Dictionary<string, object> get_buff_for_key_class(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        cmd["buff"] = get_buff(DictionaryUtils.GetValueOrDefault<string, object>(params_, "key", string.Empty).ToString(), DictionaryUtils.GetValueOrDefault<string, object>(params_, "class_id", string.Empty).ToString());

        return null;
    }
    
    /// <summary>
    /// Clears a map object by setting each of its existing fields to 0 instead of deleting the
    /// entry. The id must already exist under world["map"], or the indexer throws.
    /// </summary>
    public Dictionary<string, object> remove_object(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        // Keys are copied first because Set may write into the very dictionary being enumerated,
        // and a Dictionary changed during foreach throws.
        List<string> fields = new List<string>();
        
        foreach(KeyValuePair<string, object> pair_0 in (ClassSingleton<LibModel>.get.world["map"] as Dictionary<string, object>)[params_["id"].ToString()] as Dictionary<string, object>)
        {
            fields.Add(pair_0.Key);
        }
        
        foreach(string key in fields)
        {
            ClassSingleton<LibModel>.get.Set("map", params_["id"].ToString(), key, 0);
        }

        return null;
    }
    
    public Dictionary<string, object> subtract_param(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        int result = int.Parse(params_["value1"].ToString()) - int.Parse(params_["value2"].ToString());
        
        cmd[params_["name"].ToString()] = result;
        
        return null;
    }

    /// <summary>
    /// Charges the length of a list against a model field. params_["value"] must be an IList, such
    /// as a collection passed through by a '$' or '@' reference. Example: field 5 and a list of 3
    /// leaves 2; a field of 2 gives insufficient_resource with required 3 and have 2 and the field
    /// is left unchanged.
    /// </summary>
    public Dictionary<string, object> subtract_length(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        int left = ClassSingleton<LibModel>.get.Get(params_["class"].ToString(), params_["object"].ToString(), params_["name"].ToString());
        int val = (params_["value"] as System.Collections.IList).Count;
        
        if(left < val)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            result.Add("code", "insufficient_resource");
            result.Add("class", params_["class"]);
            result.Add("object", params_["object"]);
            result.Add("name", params_["name"]);
            result.Add("required", val);
            result.Add("have", left);
            return result;
        }
        
        ClassSingleton<LibModel>.get.Set(params_["class"].ToString(), params_["object"].ToString(), params_["name"].ToString(), left - val);
        
        return null;
    }

    /// <summary>
    /// Battle result handling lives entirely in BattleModifier. Its return value goes back to the
    /// chain as is.
    /// </summary>
    public Dictionary<string, object> apply_battle_results(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        return BattleModifier.apply_battle_modifier(params_, cmd, item);
    }

    /// <summary>
    /// Subtracts an integer amount from a model field. When the field holds less than the amount,
    /// the returned dictionary carries insufficient_resource with the class, object, name, the
    /// required amount and what was held. Example: have 30, value 50 gives required 50, have 30.
    /// </summary>
    public Dictionary<string, object> subtract(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        int left = ClassSingleton<LibModel>.get.Get(params_["class"].ToString(), params_["object"].ToString(), params_["name"].ToString());
        int val = int.Parse(params_["value"].ToString());
        Dictionary<string, object> result = null;
        
        if(left < val)
        {
            result = new Dictionary<string, object>();
            result.Add("code", "insufficient_resource");
            result.Add("class", params_["class"]);
            result.Add("object", params_["object"]);
            result.Add("name", params_["name"]);
            result.Add("required", val);
            result.Add("have", left);
        }

        ClassSingleton<LibModel>.get.Set(params_["class"].ToString(), params_["object"].ToString(), params_["name"].ToString(), left - val);
        
        return result;
    }
    
    /// <summary>
    /// Accepts any input and returns null, so a chain that names it simply continues.
    /// </summary>
    public Dictionary<string, object> check_map_empty(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        return null;
    }

    public Dictionary<string, object> load_replays(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        return null;
    }

    /// <summary>
    /// Schedules the current map object's next finish time as cmd["at"] + length_second. Example:
    /// at 1000 with length 300 stores 1300, which on_finish and the production replays later
    /// compare against the command time.
    /// </summary>
    public Dictionary<string, object> set_process_length(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        // A missing length_second defaults to 0, and the default is written into params_ itself,
        // so the object becomes due at exactly cmd["at"].
        if (params_.ContainsKey("length_second") == false)
        {
            params_.Add("length_second", 0);
        }

        ClassSingleton<LibModel>.get.Set("map", cmd["object_id"].ToString(), "at", int.Parse(cmd["at"].ToString()) + int.Parse(params_["length_second"].ToString()));

        return null;
    }

    /// <summary>
    /// Finishes a timed process on the current map object. If the stored "at" is later than the
    /// command time, it returns too_early_to_finish with expected, now and their difference: stored
    /// 1300 and command 1250 give diff 50. Equal times are allowed. On success "at" is cleared to 0
    /// and "state" is set to new_state.
    /// </summary>
    public Dictionary<string, object> on_finish(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        int at = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "at");
        int cmd_at = int.Parse(cmd["at"].ToString());

        if (at > cmd_at)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();

            result.Add("code", "too_early_to_finish");
            result.Add("expected", at);
            result.Add("now", cmd_at);
            result.Add("diff", at - cmd_at);

            return result;
        }

        ClassSingleton<LibModel>.get.Set("map", cmd["object_id"].ToString(), "at", 0);
        ClassSingleton<LibModel>.get.Set("map", cmd["object_id"].ToString(), "state", int.Parse(params_["new_state"].ToString()));

        return null;
    }

    /// <summary>
    /// Overwrites the model field with the parsed value, whatever was there before.
    /// </summary>
    public Dictionary<string, object> update(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        int value = int.Parse(params_["value"].ToString());
        
        ClassSingleton<LibModel>.get.Set(params_["class"].ToString(), params_["object"].ToString(), params_["name"].ToString(), value);
                
        return null;
    }

    /// <summary>
    /// Read-modify-write on one model field. A negative value subtracts, and there is no
    /// lower-bound check here, unlike subtract.
    /// </summary>
    public Dictionary<string, object> add(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        int add_value = int.Parse(params_["value"].ToString());
        int value = ClassSingleton<LibModel>.get.Get(params_["class"].ToString(), params_["object"].ToString(), params_["name"].ToString());
        
        ClassSingleton<LibModel>.get.Set(params_["class"].ToString(), params_["object"].ToString(), params_["name"].ToString(), value + add_value);
        
        return null;
    }
    
    /// <summary>
    /// Stores value1 + value2 in cmd under params_["name"]; nothing in the model changes.
    /// </summary>
    public Dictionary<string, object> add_param(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        int value1 = int.Parse(params_["value1"].ToString());
        int value2 = int.Parse(params_["value2"].ToString());
        int result = value1 + value2;
        
        cmd[params_["name"].ToString()] = result;
        
        return null;
    }

    /// <summary>
    /// A new generator is seeded from params_["seed"] on every call, so the same seed, min and max
    /// always give the same number, which lets repeated runs of a command agree. Whether max is
    /// included depends on MersenneTwister.Next.
    /// </summary>
    public Dictionary<string, object> random_param(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        uint seed = uint.Parse(params_["seed"].ToString());
        MersenneTwister random = new MersenneTwister(seed);

        int result = random.Next(int.Parse(params_["min"].ToString()), int.Parse(params_["max"].ToString()));
        
        cmd[params_["name"].ToString()] = result;

        return null;
    }

    /// <summary>
    /// Divides a model field in place, rounding toward negative infinity through double: 7 / 2
    /// stores 3 and -7 / 2 stores -4, where C# integer division would give -3.
    /// </summary>
    public Dictionary<string, object> divide(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        int div_value = int.Parse(params_["value"].ToString());
        int value = ClassSingleton<LibModel>.get.Get(params_["class"].ToString(), params_["object"].ToString(), params_["name"].ToString());
        
        ClassSingleton<LibModel>.get.Set(params_["class"].ToString(), params_["object"].ToString(), params_["name"].ToString(), (int)Math.Floor(value / (double)div_value));
        
        return null;
    }

    /// <summary>
    /// Parses with the invariant culture and allows only a leading sign and a decimal point, so
    /// "1.5" and "-2" parse, while exponents, thousands separators and surrounding spaces throw.
    /// </summary>
    private double DoubleParse(string val)
    {
        return double.Parse(val, System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Stores value1 / value2 in cmd, floored by default or rounded half away from zero when round
    /// is non-zero. Example: 7 / 2 gives 3 floored and 4 rounded, and -7 / 2 gives -4 either way.
    /// </summary>
    public Dictionary<string, object> divide_param(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        int result = 0;

        // params_["round"] is unboxed as int, so it must be a boxed int such as an unprefixed
        // number from config; a string produced by an '@' or '$' reference would fail the cast.
        if (params_.ContainsKey("round") == true && (int)params_["round"] != 0)
        {
            result = (int)Math.Round(DoubleParse(params_["value1"].ToString()) / DoubleParse(params_["value2"].ToString()), MidpointRounding.AwayFromZero);
        }
        else
        {
            result = (int)Math.Floor(DoubleParse(params_["value1"].ToString()) / DoubleParse(params_["value2"].ToString()));
        }

        cmd[params_["name"].ToString()] = result;
        
        return null;
    }

    /// <summary>
    /// Stores value as a whole percentage of total. A missing round or the ceil operator rounds up:
    /// value 1 and total 3 give 33.33 and store 34, while the floor operator stores 33. Any other
    /// round value writes nothing. Unlike DoubleParse, double.Parse here uses the current culture.
    /// </summary>
    public Dictionary<string, object> percent_of_total(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        if (params_.ContainsKey("round") == false || params_["round"].ToString() == RoundOperators._ceil.ToString())
        {
            cmd[params_["name"].ToString()] = (int)Math.Ceiling(double.Parse(params_["value"].ToString()) * 100.0 / double.Parse(params_["total"].ToString()));
        }
        else if (params_.ContainsKey("round") == false || params_["round"].ToString() == RoundOperators._floor.ToString())
        {
            cmd[params_["name"].ToString()] = (int)Math.Floor(double.Parse(params_["value"].ToString()) * 100.0 / double.Parse(params_["total"].ToString()));
        }

        return null;
    }

    /// <summary>
    /// Stores floor(value * percent / 100) in cmd. Example: value 250 at 15 percent gives 37.5 and
    /// stores 37.
    /// </summary>
    public Dictionary<string, object> get_percent(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        int result = (int)Math.Floor(double.Parse(params_["value"].ToString()) * double.Parse(params_["percent"].ToString()) / 100.0);

        cmd[params_["name"].ToString()] = result;
        
        return null;
    }

    /// <summary>
    /// Multiplies in long and clamps the result to the int range before storing, so 100000 * 50000
    /// = 5000000000 is stored as 2147483647 instead of wrapping.
    /// </summary>
    public Dictionary<string, object> multiply(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        long mul_value = int.Parse(params_["value"].ToString());
        long value = ClassSingleton<LibModel>.get.Get(params_["class"].ToString(), params_["object"].ToString(), params_["name"].ToString());
        long res = value * mul_value;

        if (res > int.MaxValue)
        {
            res = int.MaxValue;
        }
        else if (res < int.MinValue)
        {
            res = int.MinValue;
        }

        ClassSingleton<LibModel>.get.Set(params_["class"].ToString(), params_["object"].ToString(), params_["name"].ToString(), (int)res);
        
        return null;
    }

    /// <summary>
    /// Stores value1 * value2 in cmd as plain int multiplication, with no clamp such as multiply
    /// applies.
    /// </summary>
    public Dictionary<string, object> multiply_param(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        int multiplier = int.Parse(params_["value1"].ToString());
        int multiplicand = int.Parse(params_["value2"].ToString());
        int result = multiplier * multiplicand;
        
        cmd[params_["name"].ToString()] = result;
        
        return null;
    }

    /// <summary>
    /// Caps a model field at value: a field of 120 with value 100 becomes 100, and a field of 80 is
    /// unchanged.
    /// </summary>
    public Dictionary<string, object> min(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        int min_value = int.Parse(params_["value"].ToString());
        int value = ClassSingleton<LibModel>.get.Get(params_["class"].ToString(), params_["object"].ToString(), params_["name"].ToString());
        
        ClassSingleton<LibModel>.get.Set(params_["class"].ToString(), params_["object"].ToString(), params_["name"].ToString(), UnityEngine.Mathf.Min(value, min_value));
        
        return null;
    }

    /// <summary>
    /// Raises a model field to at least value: a field of -5 with value 0 becomes 0.
    /// </summary>
    public Dictionary<string, object> max(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        int max_value = int.Parse(params_["value"].ToString());
        int value = ClassSingleton<LibModel>.get.Get(params_["class"].ToString(), params_["object"].ToString(), params_["name"].ToString());
        
        ClassSingleton<LibModel>.get.Set(params_["class"].ToString(), params_["object"].ToString(), params_["name"].ToString(), UnityEngine.Mathf.Max(value, max_value));
        
        return null;
    }

    /// <summary>
    /// Stores the larger of value1 and value2 in cmd under params_["name"].
    /// </summary>
    public Dictionary<string, object> max_param(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        int value1 = int.Parse(params_["value1"].ToString());
        int value2 = int.Parse(params_["value2"].ToString());
        int result = UnityEngine.Mathf.Max(value1, value2);
        
        cmd[params_["name"].ToString()] = result;
        
        return null;
    }

    /// <summary>
    /// Adds 10 to user/stats/fame only when destroyed is present and above 30; 30 itself gives
    /// nothing, 31 gives the bonus.
    /// </summary>
    public Dictionary<string, object> give_fame(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        int fame = ClassSingleton<LibModel>.get.Get("user", "stats", "fame");
        
        if(params_.ContainsKey("destroyed") == true && int.Parse(params_["destroyed"].ToString()) > 30)
        {
            ClassSingleton<LibModel>.get.Set("user", "stats", "fame", fame + 10);
        }
        
        return null;
    }
    
    /// <summary>
    /// Adds one unit of type value to a queue stored as flat model fields: &lt;queue&gt;_start and
    /// &lt;queue&gt;_end bound the slots, &lt;queue&gt;_&lt;i&gt; holds a type and
    /// &lt;queue&gt;_&lt;i&gt;counter its count. A unit equal to on_top goes to the front, a type
    /// already queued gets its counter raised, and any other type is appended. Example: slots [5
    /// x2, 7 x1] and push 7 give [5 x2, 7 x2].
    /// </summary>
    public Dictionary<string, object> push(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        string queue = params_["queue"].ToString();
        int end = ClassSingleton<LibModel>.get.Get(params_["class"].ToString(), params_["object"].ToString(), queue + "_end");
        int start = ClassSingleton<LibModel>.get.Get(params_["class"].ToString(), params_["object"].ToString(), queue + "_start");
        int count = end - start;
        int unitType = int.Parse(params_["value"].ToString());
        
        // The front insertion happens only when the queue is non-empty and its first slot is not
        // already that type. If it is, control falls to the merge loop, which finds the first slot
        // and raises its counter instead.
        if(int.Parse(params_["on_top"].ToString()) == unitType && count > 0 && ClassSingleton<LibModel>.get.Get(params_["class"].ToString(), params_["object"].ToString(), queue + "_" + start) != unitType)
        {
            // Slots are copied one place up starting from the last, so each is read before the
            // copy below overwrites it. Example: [5 x2, 7 x1] pushed with on_top 9 becomes [9 x1,
            // 5 x2, 7 x1] and end grows by one.
            for(int i = count - 1; i >= 0; i --)
            {
                int index = start + i;
                int item_type = ClassSingleton<LibModel>.get.Get(params_["class"].ToString(), params_["object"].ToString(), queue + "_" + index);
                int item_count = ClassSingleton<LibModel>.get.Get(params_["class"].ToString(), params_["object"].ToString(), queue + "_" + index + "counter");
                
                index ++;
                
                ClassSingleton<LibModel>.get.Set(params_["class"].ToString(), params_["object"].ToString(), queue + "_" + index, item_type);
                ClassSingleton<LibModel>.get.Set(params_["class"].ToString(), params_["object"].ToString(), queue + "_" + index + "counter", item_count);
            }
            
            ClassSingleton<LibModel>.get.Set(params_["class"].ToString(), params_["object"].ToString(), queue + "_" + start, unitType);
            ClassSingleton<LibModel>.get.Set(params_["class"].ToString(), params_["object"].ToString(), queue + "_" + start + "counter", 1);
            ClassSingleton<LibModel>.get.Set(params_["class"].ToString(), params_["object"].ToString(), queue + "_end", end + 1);
            
            return null;
        }
        
        // Any slot of the same type is merged into, not just the last, so a type is counted in one
        // slot even when other types sit between.
        for(int i = 0; i < count; i ++)
        {
            int index = start + i;
            
            if(ClassSingleton<LibModel>.get.Get(params_["class"].ToString(), params_["object"].ToString(), queue + "_" + index) == unitType)
            {
                int unitCount = ClassSingleton<LibModel>.get.Get(params_["class"].ToString(), params_["object"].ToString(), queue + "_" + index + "counter");
                
                ClassSingleton<LibModel>.get.Set(params_["class"].ToString(), params_["object"].ToString(), queue + "_" + index + "counter", unitCount + 1);
                
                return null;
            }
        }
        
        // No slot of this type exists yet, so a new slot with counter 1 is written at end and end
        // advances.
        ClassSingleton<LibModel>.get.Set(params_["class"].ToString(), params_["object"].ToString(), queue + "_" + end, unitType);
        ClassSingleton<LibModel>.get.Set(params_["class"].ToString(), params_["object"].ToString(), queue + "_" + end + "counter", 1);
        ClassSingleton<LibModel>.get.Set(params_["class"].ToString(), params_["object"].ToString(), queue + "_end", end + 1);
        
        return null;
    }

    /// <summary>
    /// Removes one unit from the front of the queue and stores its type in cmd under
    /// params_["name"]. Example: [5 x2] pops 5 and leaves [5 x1]; the next pop clears the slot and
    /// moves start forward by one. end is never changed here, so end - start shrinks as units
    /// leave.
    /// </summary>
    public Dictionary<string, object> pop(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        string queue = params_["queue"].ToString();
        int start = ClassSingleton<LibModel>.get.Get(params_["class"].ToString(), params_["object"].ToString(), queue + "_start");
        int value = ClassSingleton<LibModel>.get.Get(params_["class"].ToString(), params_["object"].ToString(), queue + "_" + start);
        
        cmd[params_["name"].ToString()] = value;

        // A type of 0 at the front means the queue is empty; 0 is still written to cmd so later
        // modifiers can test it, and nothing else changes.
        if (value == 0)
        {
            return null;
        }

        int count = ClassSingleton<LibModel>.get.Get(params_["class"].ToString(), params_["object"].ToString(), queue + "_" + start + "counter") - 1;
        
        ClassSingleton<LibModel>.get.Set(params_["class"].ToString(), params_["object"].ToString(), queue + "_" + start + "counter", count);

        if (count == 0)
        {
            ClassSingleton<LibModel>.get.Set(params_["class"].ToString(), params_["object"].ToString(), queue + "_" + start, 0);
            ClassSingleton<LibModel>.get.Set(params_["class"].ToString(), params_["object"].ToString(), queue + "_start", start + 1);
        }
        
        return null;
    }

    /// <summary>
    /// Reads a config value and stores it in cmd under params_["name"]: p1 names a section, which
    /// must exist and be non-empty, p2 and p3 step into it, and p4 indexes a list value. Each
    /// missing step returns nodata with the key that failed. Example: p1 "units", p2 "12", p3
    /// "HousingSpace" reads that unit's housing space and applies buffs keyed "HousingSpace".
    /// </summary>
    public Dictionary<string, object> read_config(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        Dictionary<string, object> configSection = MonoSingleton<Config>.get.Value<Dictionary<string, object>>(new string[] {params_["p1"].ToString()});
        object readValue = 0;

        Dictionary<string, object> result = new Dictionary<string, object>();

        if (configSection == null || configSection.Count == 0)
        {
            result.Add("code", "nodata");
            result.Add("key", params_["p1"].ToString());
            return result;
        } else if (params_.ContainsKey("p2") == true)
        {
            if (configSection.ContainsKey(params_["p2"].ToString()) == true)
            {
                configSection = configSection[params_["p2"].ToString()] as Dictionary<string, object>;
            }
            else
            {
                result.Add("code", "nodata");
                result.Add("key", params_["p2"].ToString());
                return result;
            }
        }
        if (params_.ContainsKey("p3") == true)
        {
            if (configSection.ContainsKey(params_["p3"].ToString()) == true)
            {
                // Without p3 readValue stays 0, so the name receives 0, and buffing 0 still gives
                // 0.
                readValue = configSection[params_["p3"].ToString()];
            }
            else
            {
                result.Add("code", "nodata");
                result.Add("key", params_["p3"].ToString());
                return result;
            }
        }
        System.Collections.IList checkArray = readValue as System.Collections.IList;
        string p4 = DictionaryUtils.GetValueOrDefault<string, object>(params_, "p4", string.Empty).ToString();
        int arrayIndex;

        // p4 applies only when the value read is a list. A missing, non-numeric or negative p4
        // keeps the whole value, while an index past the end returns nodata.
        if (int.TryParse(p4, out arrayIndex) == true && arrayIndex >= 0 && checkArray != null)
        {
            if(checkArray.Count > arrayIndex)
            {
                readValue = checkArray[arrayIndex];
            }
            else
            {
                result.Add("code", "nodata");
                result.Add("key", string.Format("p1 {0} p2 {1} p3 {2} p4 {3}", params_["p1"], params_["p2"], params_["p3"], arrayIndex));
                return result;
            }
        }
        // Any non-empty raw_value, even "0" or "false", skips buffing and stores the value as
        // read.
        if (string.IsNullOrEmpty(DictionaryUtils.GetValueOrDefault<string, object>(params_, "raw_value", string.Empty).ToString()) == false)
        {
            cmd[params_["name"].ToString()] = readValue;
        }
        else
        {
            // The section dictionary is passed as the buff item, so its own class_id decides which
            // class-restricted buffs apply, and p3 is the buff key.
            cmd[params_["name"].ToString()] = get_buffed_value(readValue, DictionaryUtils.GetValueOrDefault<string, object>(params_, "p3", string.Empty).ToString(), configSection);
        }

        return null;
    }

    public Dictionary<string, object> check_param_for_variable(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        if (params_.ContainsKey("operator") == false || params_["operator"].ToString() == CheckParamOperators._equal.ToString())
        {
            cmd[params_["name"].ToString()] = (params_["expected"].ToString() == params_["actual"].ToString());
        }
        else if (params_.ContainsKey("operator") == false || params_["operator"].ToString() == CheckParamOperators._not_equal.ToString())
        {
            cmd[params_["name"].ToString()] = (params_["expected"].ToString() != params_["actual"].ToString());
        }
        else if (params_["operator"].ToString() == CheckParamOperators._more.ToString())
        {
            cmd[params_["name"].ToString()] = (int.Parse(params_["expected"].ToString()) <= int.Parse(params_["actual"].ToString()));
        }
        else if (params_["operator"].ToString() == CheckParamOperators._less.ToString())
        {
            cmd[params_["name"].ToString()] = (int.Parse(params_["expected"].ToString()) >= int.Parse(params_["actual"].ToString()));
        }
        else if (params_["operator"].ToString() == CheckParamOperators._more_equal.ToString())
        {
            cmd[params_["name"].ToString()] = (int.Parse(params_["expected"].ToString()) < int.Parse(params_["actual"].ToString()));
        }
        else if (params_["operator"].ToString() == CheckParamOperators._less_equal.ToString())
        {
            cmd[params_["name"].ToString()] = (int.Parse(params_["expected"].ToString()) > int.Parse(params_["actual"].ToString()));
        }

        return null;
    }

    /// <summary>
    /// Fails the chain when expected and actual do not meet the operator, which defaults to
    /// equality on their string forms. The ordering operators parse both as int; _more passes only
    /// when expected is greater than actual, so expected 5 with actual 3 passes and actual 5 fails.
    /// An unknown operator never fails.
    /// </summary>
    public Dictionary<string, object> check_param(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        string actionOnParams = DictionaryUtils.GetValueOrDefault<string, object>(params_, "operator", string.Empty).ToString();
        bool raise_error = false;

        if(string.IsNullOrEmpty(actionOnParams) || actionOnParams == CheckParamOperators._equal.ToString())
        {
            if (params_["expected"].ToString() != params_["actual"].ToString())
            {
                raise_error = true;
            }
        }
        else if(actionOnParams == CheckParamOperators._not_equal.ToString())
        {
            if(params_["expected"].ToString() == params_["actual"].ToString())
            {
                raise_error = true;
            }
        }
        else if (actionOnParams == CheckParamOperators._more.ToString())
        {
            if (int.Parse(params_["expected"].ToString()) <= int.Parse(params_["actual"].ToString()))
            {
                raise_error = true;
            }
        }
        else if (actionOnParams == CheckParamOperators._less.ToString())
        {
            if (int.Parse(params_["expected"].ToString()) >= int.Parse(params_["actual"].ToString()))
            {
                raise_error = true;
            }
        }
        else if (actionOnParams == CheckParamOperators._more_equal.ToString())
        {
            if (int.Parse(params_["expected"].ToString()) < int.Parse(params_["actual"].ToString()))
            {
                raise_error = true;
            }
        }
        else if (actionOnParams == CheckParamOperators._less_equal.ToString())
        {
            if (int.Parse(params_["expected"].ToString()) > int.Parse(params_["actual"].ToString()))
            {
                raise_error = true;
            }
        }

        if (raise_error == true)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();

            // error_message becomes the code, so it must be present whenever the check fails.
            // class_id_to_fix is unboxed as int and defaults to -1, and action_to_fix and res
            // default to empty strings.
            result.Add("code", params_["error_message"]);
            result.Add("expected", params_["expected"]);
            result.Add("actual", params_["actual"]);
            result.Add("class_id_to_fix", (int)DictionaryUtils.GetValueOrDefault<string, object>(params_, "class_id_to_fix", -1));
            result.Add("action_to_fix", DictionaryUtils.GetValueOrDefault<string, object>(params_, "action_to_fix", string.Empty).ToString());
            result.Add("res", DictionaryUtils.GetValueOrDefault<string, object>(params_, "res", string.Empty).ToString());

            return result;
        }

        return null;
    }

    /// <summary>
    /// Passes when the string form of actual equals that of any element of the expected list; a
    /// non-list expected matches nothing. Example: expected [3, 7, 9] and actual "7" pass.
    /// </summary>
    public Dictionary<string, object> check_param_include(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        System.Collections.IList expected = params_["expected"] as System.Collections.IList;
        // The flag is unboxed as int, so it must be a boxed int when present; any non-zero value
        // turns a miss into a silent success.
        bool dont_raise_error = (int)DictionaryUtils.GetValueOrDefault<string, object>(params_, "dont_raise_error", 0) != 0 ? true : false;

        if (params_.ContainsKey("search_result"))
        {
            // search_result is preset to 1 and set to 0 only on a match, so 0 means found. With
            // dont_raise_error set, a miss leaves it at 1 for later modifiers to test.
            cmd[params_["search_result"].ToString()] = 1;
        }

        if (expected != null)
        {
            for (int i = 0; i < expected.Count; i++)
            {
                object val = expected[i];

                if (val.ToString() == params_["actual"].ToString())
                {
                    if (params_.ContainsKey("search_result"))
                    {
                        cmd[params_["search_result"].ToString()] = 0;
                    }

                    return null;
                }
            }
        }

        if (dont_raise_error)
        {
            return null;
        }

        Dictionary<string, object> result = new Dictionary<string, object>();

        result.Add("code", params_["error_message"]);
        result.Add("expected", params_["expected"]);
        result.Add("actual", params_["actual"]);

        return result;
    }

    /// <summary>
    /// Fails unless the model field is strictly greater than value: a field of 10 against value 10
    /// fails, 11 passes.
    /// </summary>
    public Dictionary<string, object> above(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        int value = 0;

        value = ClassSingleton<LibModel>.get.Get(params_["class"].ToString(), params_["object"].ToString(), params_["name"].ToString());

        if (value <= int.Parse(params_["value"].ToString()))
        {
            Dictionary<string, object> result = new Dictionary<string, object>();

            result.Add("code", "should be above, but it's less or equal");

            return result;
        }
        
        return null;
    }

    /// <summary>
    /// Fails only when the model field is below value, so equal passes.
    /// </summary>
    public Dictionary<string, object> above_equal(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        int value = 0;
            
        value = ClassSingleton<LibModel>.get.Get(params_["class"].ToString(), params_["object"].ToString(), params_["name"].ToString());
        
        if(value < int.Parse(params_["value"].ToString()))
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
        
            result.Add("code", "should be above or equal, but it's less");
            
            return result;
        }
                
        return null;
    }
    
    /// <summary>
    /// Fails only when the model field exceeds value, so equal passes.
    /// </summary>
    public Dictionary<string, object> below_equal(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        int value = 0;
        
        value = ClassSingleton<LibModel>.get.Get(params_["class"].ToString(), params_["object"].ToString(), params_["name"].ToString());
        
        if(value > int.Parse(params_["value"].ToString()))
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            
            result.Add("code", "should be below or equal, but it's more");
            
            return result;
        }
        
        return null;
    }

    /// <summary>
    /// Fails unless the model field equals value exactly.
    /// </summary>
    public Dictionary<string, object> equals(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        int value = 0;
        
        value = ClassSingleton<LibModel>.get.Get(params_["class"].ToString(), params_["object"].ToString(), params_["name"].ToString());
        
        if(value != int.Parse(params_["value"].ToString()))
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            
            result.Add("code", "should be equal, but it's not");
            
            return result;
        }
        
        return null;
    }

    /// <summary>
    /// Fails when the model field equals value; any other value passes.
    /// </summary>
    public Dictionary<string, object> not_equals(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        int value = 0;
        
        value = ClassSingleton<LibModel>.get.Get(params_["class"].ToString(), params_["object"].ToString(), params_["name"].ToString());

        if (value == int.Parse(params_["value"].ToString()))
        {
            Dictionary<string, object> result = new Dictionary<string, object>();

            result.Add("code", "should be equal, but it's not");

            return result;
        }
        
        return null;
    }

    public Dictionary<string, object> command_like(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        return null;
    }
    
    /// <summary>
    /// Runs a named modifier chain from config, found at section -&gt; class -&gt; optional state
    /// -&gt; name. Example: section "actions", class "factory", state 2, name "on_finish_one_unit"
    /// reads actions.factory["2"].on_finish_one_unit. Each missing step returns nodata with that
    /// key. Modifiers run in order against the same cmd and item, and the first non-null result
    /// stops the chain and is returned.
    /// </summary>
    public Dictionary<string, object> execute_action(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {   
        Dictionary<string, object> section = MonoSingleton<Config>.get.Value<Dictionary<string, object>>(new string[] {params_["section"].ToString()});
        Dictionary<string, object> result;
        Dictionary<string, object> action;

        if (section == null)
        {
            result = new Dictionary<string, object>();
            result.Add("code", "nodata");
            result.Add("key", params_["section"]);
            return result;
        }
        
        if(section.ContainsKey(params_["class"].ToString()) == false)
        {
            result = new Dictionary<string, object>();
            result.Add("code", "nodata");
            result.Add("key", params_["class"]);
            return result;
        }
            
        action = section[params_["class"].ToString()] as Dictionary<string, object>;
            
        if(action == null)
        {
            result = new Dictionary<string, object>();
            result.Add("code", "nodata");
            result.Add("key", params_["class"]);
            return result;
        }

        if (params_.ContainsKey("state") == true)
        {
            // The state may be an int from LibModel.Get, as the production handlers pass it, and
            // is matched through its string form.
            if (action.ContainsKey(params_["state"].ToString()) == false)
            {
                result = new Dictionary<string, object>();
                result.Add("code", "nodata");
                result.Add("key", params_["state"]);
                return result;
            }

            action = action[params_["state"].ToString()] as Dictionary<string, object>;
        }
            
        if(action.ContainsKey(params_["name"].ToString()) == false)
        {
            result = new Dictionary<string, object>();
            result.Add("code", "nodata");
            result.Add("key", params_["name"]);
            return result;
        }
            
        // The list is tried both as a typed dictionary array and as object[]; only a non-null
        // typed array is run below.
        Dictionary<string, object>[] modifiers = action[params_["name"].ToString()] as Dictionary<string, object>[];
        object[] modifiers_1 = action[params_["name"].ToString()] as object[];

        if (modifiers == null && modifiers_1 == null)
        {
            result = new Dictionary<string, object>();
            result.Add("code", "nodata");
            result.Add("key", params_["name"]);
            return result;
        }

        if (modifiers != null)
        {
            foreach (Dictionary<string, object> modifier in modifiers)
            {
                // Every modifier shares cmd and item, so a value stored in cmd by one is visible
                // to the next through an '@' reference.
                result = ExecuteModifier(modifier, cmd, item);

                if (result != null)
                {
                    return result;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Copies the model field p1/p2/p3 into cmd under params_["name"]. If any of the four keys is
    /// missing it returns nodata without a key, unlike read_config.
    /// </summary>
    public Dictionary<string, object> read_model(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        int value = 0;

        if (params_.ContainsKey("p1") == false || params_.ContainsKey("p2") == false || params_.ContainsKey("p3") == false || params_.ContainsKey("name") == false)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            result.Add("code", "nodata");
            return result;
        }

        value = ClassSingleton<LibModel>.get.Get(params_["p1"].ToString(), params_["p2"].ToString(), params_["p3"].ToString());
        cmd[params_["name"].ToString()] = value;

        return null;
    }

    /// <summary>
    /// Converts collected graves into a resource gain by rewriting params_ as an add on
    /// user/resources/&lt;resource&gt;. Example: grave lists of 3 and 2 with resource_count 10 add
    /// 50.
    /// </summary>
    public Dictionary<string, object> collect_graves(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        int graves_count = 0;

        // graves must be exactly a Dictionary<string, List<Int2>>. The as-cast gives null for any
        // other type, and the foreach then throws.
        foreach (KeyValuePair<string, List<Int2>> pair_0 in params_["graves"] as Dictionary<string, List<Int2>>)
        {
            graves_count += pair_0.Value.Count;
        }
        // params_ is changed in place before being handed to add, so the caller's dictionary keeps
        // these class, object, name and value entries afterwards.
        params_["class"] = "user";
        params_["object"] = "resources";
        params_["name"] = params_["resource"];
        params_["value"] = int.Parse(params_["resource_count"].ToString()) * graves_count;

        return add(params_, cmd, item);
    }
    
    /// <summary>
    /// Stores the square root of value, truncated toward zero, in cmd: 10 gives 3.16 and stores 3.
    /// Only a decimal point is allowed, in the current culture, so a signed input such as "-4"
    /// fails to parse.
    /// </summary>
    public Dictionary<string, object> sqrt_param(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        double value = Math.Sqrt(double.Parse(params_["value"].ToString(), System.Globalization.NumberStyles.AllowDecimalPoint));
        
        if(cmd.ContainsKey(params_["name"].ToString()) == false)
        {
            cmd.Add(params_["name"].ToString(), (int)value);
        }
        else
        {
            cmd[params_["name"].ToString()] = (int)value;
        }

        return null;
    }

    /// <summary>
    /// Passes the whole parameter dictionary to LibProcessor to show a message; nothing happens in
    /// DryMode.
    /// </summary>
    public Dictionary<string, object> show_message(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        if(ClassSingleton<LibModel>.get.DryMode)
        {
            return null;
        }

        ClassSingleton<LibProcessor>.get.SetShowMessage(true, params_);

        return null;
    }

    /// <summary>
    /// Push registration and reset are handed to LibProcessor with the modifier's parameters and
    /// skipped in DryMode.
    /// </summary>
    public Dictionary<string, object> register_push(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        if(ClassSingleton<LibModel>.get.DryMode == false)
        {
            ClassSingleton<LibProcessor>.get.RegisterPush(params_);
        }
        return null;
    }

    public Dictionary<string, object> reset_push(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        if (ClassSingleton<LibModel>.get.DryMode == false)
        {
            ClassSingleton<LibProcessor>.get.ResetPush(params_);
        }

        return null;
    }
    
    /// <summary>
    /// Each parameter key is matched by substring. A key containing "reset_" removes the user
    /// subtree named by its value. One containing "cmd_" sets
    /// allowed_action/&lt;key&gt;&lt;value&gt; to 1, so "cmd_1": "build" sets "cmd_1build". One
    /// containing "param_" sets allowed_action/&lt;key without the prefix&gt; to its int value.
    /// Other keys, such as "modifier", are ignored. Filters are switched on afterwards.
    /// </summary>
    public Dictionary<string, object> allow_action(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        if(ClassSingleton<LibModel>.get.DryMode == true)
        {
            return null;
        }
        
        foreach(string key in params_.Keys)
        {
            // The checks are tried in this order, so a key containing both "reset_" and "cmd_" is
            // treated as a reset.
            if(key.IndexOf("reset_") >= 0)
            {
                ClassSingleton<LibModel>.get.RemoveKey("user", params_[key].ToString(), string.Empty, false);
            }
            else if(key.IndexOf("cmd_") >= 0)
            {
                ClassSingleton<LibModel>.get.Set("user", "allowed_action", key + params_[key].ToString(), 1);
            }
            else if (key.IndexOf("param_") >= 0)
            {
                ClassSingleton<LibModel>.get.Set("user", "allowed_action", key.Substring("param_".Length), int.Parse(params_[key].ToString()));
            }
        }

        ClassSingleton<LibProcessor>.get.SetFilters(true);
        
        return null;
    }
    
    public Dictionary<string, object> verify_transaction(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        return null;
    }
    
    public Dictionary<string, object> apply_scan(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        return null;
    }
    
    public Dictionary<string, object> apply_visiting(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        return null;
    }
        
    public Dictionary<string, object> apply_replay_modifier(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        return null;
    }
    
    /// <summary>
    /// Builds a BasicAction from params_ and the "cmd" string and executes it, unless it is a scan
    /// while Feature.TutorialLessRequests is on. In that case the tutorial mission is loaded
    /// through LibProcessor instead, which needs item["code"] and an int "mission" when present.
    /// Skipped in DryMode; a missing "cmd" returns "no cmd".
    /// </summary>
    public Dictionary<string, object> create_cc_cmd(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        if(ClassSingleton<LibModel>.get.DryMode)
        {
            return null;
        }

        Dictionary<string, object> result;
        if (params_.ContainsKey("cmd") == false)
        {
            result = new Dictionary<string, object>();
            result.Add("code", "no cmd");
            return result;
        }

        BasicAction basicAction = new BasicAction(40101, 1, -1, params_, params_["cmd"].ToString());

        if (basicAction.ActionName == "scan" && Feature.TutorialLessRequests())
        {
            ClassSingleton<LibProcessor>.get.ShouldLoadTutorialMission((int)DictionaryUtils.GetValueOrDefault<string, object>(params_, "mission", 0), basicAction.Parameters, params_["cmd"].ToString(), item["code"].ToString());
            ClassSingleton<LibProcessor>.get.UpdateLastMission(basicAction.ActionName, params_);
        }
        else
        {
            basicAction.Execute(false, true, true, true);
        }

        return null;
    }

    /// <summary>
    /// Finishes a factory's whole production at once; a stored "at" of 0 or less fails. In DryMode
    /// it only estimates times and capacity into cmd. Otherwise it forces every queued unit due now
    /// and runs actions.&lt;factory_class&gt;.&lt;state&gt;.on_finish_one_unit once per unit,
    /// summing the skipped time into cmd["total_time"].
    /// </summary>
    public Dictionary<string, object> finish_units_production(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        if (ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "at") <= 0)
        {
            return new Dictionary<string, object>()
            {
                { "code", "factory is not in production state" }
            };
        }

        string queue = params_["queue"].ToString();
        int start = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), queue + "_start");
        int count = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), queue + "_end") - start;
        int finishCount = 1;
        int index = 0;

        // The DryMode branch computes three figures. total_time uses the boosted build time
        // throughout, total_time_real lets the boost run out at boost_till, and time_to_limit is
        // when the spaceport capacity is reached. It then returns "military base is full" when the
        // queue exceeds that capacity. The cmd figures are written even in that case.
        if (ClassSingleton<LibModel>.get.DryMode == true)
        {
            bool boost = Feature.Boost();
            int boostTill = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "boost_till");
            // boost_amp is unboxed as int and divides build times while the boost lasts,
            // defaulting to 1. MaxLimit, HousingSpace and BuildTime below are also unboxed as
            // ints.
            int units_amp = (int)DictionaryUtils.GetValueOrDefault<string, object>(item, "boost_amp", 1);
            int spaceportId = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "spaceport_id");
            int spaceportCode = ClassSingleton<LibModel>.get.Get("map", spaceportId.ToString(), "code");
            Dictionary<string, object> spaceportModel = LibProcessor.GetConfigItemByCode(spaceportCode);
            int unitsLimit = (int)spaceportModel["MaxLimit"] - ClassSingleton<LibModel>.get.Get("factory_units", cmd["object_id"].ToString(), "total");
            int finishTime = 0;
            int now = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "at");
            bool canUseBoost = boostTill > now;
            bool stillProduction = canUseBoost;
            // Time left on the unit already in production: stored at 1060 with command time 1000
            // gives 60, which seeds both totals.
            int remainingTime = now - (int)cmd["at"];
            int out_ = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "out");
            int outUnitCode = ClassSingleton<LibModel>.get.Get("user", "upgrades", out_.ToString());
            int housingSpaceOut = (int)LibProcessor.GetConfigUnitByCode(outUnitCode)["HousingSpace"];
            int unitCount = 0;
            int limitCount = 0;
            int housingSpace;
            int buildTime;
            int boostBuildTime;
            int total_housingSpace;
            bool addRealTime;

            // The unit already in production takes capacity too. Example: MaxLimit 20, factory
            // total 10 and an out unit of housing 2 leave 8.
            unitsLimit -= housingSpaceOut;
            finishTime += remainingTime;
            unitCount = finishTime;

            for (int i = 0; i < count; i++)
            {
                index = start + i;

                // finishCount is reused here to hold the slot's upgrade key, which is mapped to
                // the unit type through user/upgrades.
                finishCount = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), queue + "_" + index);

                int counter = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), queue + "_" + index + "counter");

                int unitType = ClassSingleton<LibModel>.get.Get("user", "upgrades", finishCount.ToString());
                Dictionary<string, object> modelUnit = LibProcessor.GetConfigUnitByCode(unitType);

                housingSpace = (int)modelUnit["HousingSpace"];
                buildTime = (int)modelUnit["BuildTime"];
                boostBuildTime = buildTime;

                if (boost && canUseBoost)
                {
                    // Example: BuildTime 100 with boost_amp 2 gives 50, and 3 with boost_amp 2
                    // gives 1.5, rounded away from zero to 2.
                    boostBuildTime = (int)Math.Round(buildTime / (double)units_amp, MidpointRounding.AwayFromZero);
                }

                unitCount += boostBuildTime * counter;

                total_housingSpace = housingSpace * counter;
                addRealTime = true;
                int notAddedToTimeToLimit = 0;

                // Only the first slot that overflows sets the limit. notAddedToTimeToLimit is how
                // many of its units still fit: 3 spaces left at housing 2 gives 1, and limitCount
                // starts from the time already reached.
                if (unitsLimit < total_housingSpace && limitCount == 0)
                {
                    notAddedToTimeToLimit = (int)Math.Floor(unitsLimit / (double)housingSpace);
                    limitCount = finishTime;
                }

                // While the boost is active each unit advances the simulated clock. Boosted time
                // is used until now passes boostTill, after which the remaining units of this slot
                // take full time, and finishTime is updated here instead of below.
                if (boost && stillProduction)
                {
                    for (int k = 0; k < counter; k++)
                    {
                        int time = stillProduction ? boostBuildTime : buildTime;

                        now += time;

                        if (k < notAddedToTimeToLimit)
                        {
                            limitCount += time;
                        }

                        finishTime += time;
                        stillProduction = boostTill > now;
                        addRealTime = false;
                    }
                }
                else
                {
                    // Without boost the units that still fit add their full build time to the
                    // limit. Example: limitCount 60 plus 1 x 100 gives 160.
                    if (notAddedToTimeToLimit > 0)
                    {
                        limitCount += notAddedToTimeToLimit * buildTime;
                    }
                }

                unitsLimit -= total_housingSpace;

                if (addRealTime)
                {
                    finishTime += buildTime * counter;
                }
            }

            cmd["total_time"] = unitCount;
            cmd["total_time_real"] = finishTime;

            // If capacity was never reached, the limit time equals the real finish time.
            if (limitCount == 0)
            {
                limitCount = finishTime;
            }

            cmd["time_to_limit"] = limitCount;

            if (unitsLimit < 0)
            {
                Dictionary<string, object> result_ = new Dictionary<string, object>();
                
                result_.Add("code", "military base is full");
                
                return result_;
            }

            return null;
        }

        // finishCount restarts at 1 here, so the loop below runs once more than the queued
        // counters sum.
        for (int i = 0; i < count; i++)
        {
            index = start + i;
            finishCount += ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), queue + "_" + index + "counter");
        }

        int totalTime = 0;

        params_["section"] = "actions";
        params_["class"] = params_["factory_class"].ToString();
        // The state is read once before the loop, so every iteration runs the action list of the
        // state the factory had at the start.
        params_["state"] = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "state");
        params_["name"] = "on_finish_one_unit";
        int stopped = 0;
        
        for (int i = 0; i < finishCount; i++)
        {
            if (ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "at") > 0)
            {
                // Adds the time skipped for the unit now in progress: stored at 1300 with command
                // time 1000 adds 300. When at is 0 nothing is added but the action still runs.
                totalTime += ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "at") - int.Parse(cmd["at"].ToString());
            }

            // The stored finish time is pulled back to the command time so that a check comparing
            // the two, as on_finish does, sees the unit as due.
            ClassSingleton<LibModel>.get.Set("map", cmd["object_id"].ToString(), "at", int.Parse(cmd["at"].ToString()));

            Dictionary<string, object> result = execute_action(params_, cmd, item);

            if (result != null)
            {
                return result;
            }
        }

        // A stopped flag of 1 left by the actions means production could not be completed, which
        // is reported even though units may already have been finished.
        stopped = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "stopped");
        if(stopped == 1)
        {
            Dictionary<string, object> result_ = new Dictionary<string, object>();
            
            result_.Add("code", "can not finish production");
            
            return result_;
        }
        
        cmd["total_time"] = totalTime;

        return null;
    }

    /// <summary>
    /// Replays a factory's production up to the command time, finishing each unit whose scheduled
    /// time has passed and stopping production once the next unit would overflow capacity. cmd must
    /// already hold current_units, housing_space and units_limit as integers. cmd["at"] is
    /// temporarily moved to each unit's own finish time and restored to the command time on every
    /// exit.
    /// </summary>
    public Dictionary<string, object> build_all_units_till_cmd(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        // A factory that is idle (at 0) or already stopped cannot be replayed.
        if(ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "at") == 0 || ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "stopped") == 1)
        {
            return new Dictionary<string, object>()
            {
                {"code", "factory is not in production state"}
            };
        }

        string queue = params_["queue"].ToString();
        int start = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), queue + "_start");
        int count = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), queue + "_end") - start;
        // Counts one more than the queued counters; it only bounds the loop, which normally ends
        // earlier through the time checks.
        int finishCount = 1;
        int index;

        for (int i = 0; i < count; i ++)
        {
            index = start + i;
            finishCount += ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), queue + "_" + index + "counter");
        }

        int currentTime = int.Parse(cmd["at"].ToString());
        params_["section"] = "actions";
        params_["class"] = "factory";
        params_["state"] = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "state");

        for(int i = 0; i < finishCount; i ++)
        {
            params_["name"] = "on_finish_one_unit";

            // Stops once the factory is idle or the next unit is still in the future: command time
            // 1000 with stored at 1050 ends the replay.
            if(ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "at") == 0 || currentTime < ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "at"))
            {
                break;
            }
                
            // Checked before finishing the unit, so the unit that would exceed units_limit is
            // never completed; stop_production runs instead.
            if(int.Parse(cmd["current_units"].ToString()) + int.Parse(cmd["housing_space"].ToString()) > int.Parse(cmd["units_limit"].ToString()))
            {
                params_["name"] = "stop_production";

                Dictionary<string, object> result2 = execute_action(params_, cmd, item);

                if(result2 != null)
                {
                    cmd["at"] = currentTime;
                    return result2;
                }

                break;
            }
                
            // The action runs as if at the unit's finish time. set_process_length adds to
            // cmd["at"], so the next unit is scheduled from when the previous one finished, not
            // from the command time.
            cmd["at"] = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "at");
            Dictionary<string, object> result = execute_action(params_, cmd, item);
                
            if(result != null)
            {
                cmd["at"] = currentTime;
                return result;
            }
                
            // If the next unit is already due, its type and housing space are looked up now so the
            // capacity check can run before it is finished.
            if(ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "at") > 0 && currentTime >= ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "at"))
            {
                params_["p1"] = "user";
                params_["p2"] = "upgrades";
                params_["p3"] = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "out");
                params_["name"] = "unit_type";

                // read_model stores the unit type under cmd["unit_type"], which read_config then
                // uses as p2.
                result = read_model(params_, cmd, item);

                if(result != null)
                {
                    cmd["at"] = currentTime;
                    return result;
                }

                // cmd_version 1 reads unit data from the "units" config section; other commands
                // read from the section named by item's production_type.
                if(cmd.ContainsKey("cmd_version") && int.Parse(cmd["cmd_version"].ToString()) == 1)
                {
                    params_["p1"] = "units";
                }
                else
                {
                    params_["p1"] = item["production_type"];
                }

                params_["p2"] = cmd["unit_type"];
                params_["p3"] = "HousingSpace";
                params_["name"] = "housing_space";

                result = read_config(params_, cmd, item);

                if(result != null)
                {
                    cmd["at"] = currentTime;
                    return result;
                }

                if(int.Parse(cmd["current_units"].ToString()) + int.Parse(cmd["housing_space"].ToString()) > int.Parse(cmd["units_limit"].ToString()))
                {
                    params_["name"] = "stop_production";
                    result = execute_action(params_, cmd, item);

                    if(result != null)
                    {
                        cmd["at"] = currentTime;
                        return result;
                    }

                    break;
                }
            }
        }

        cmd["at"] = currentTime;
        return null;
    }

    /// <summary>
    /// The same time-based replay as build_all_units_till_cmd for the "new_factory" action class,
    /// without the stopped flag and without any capacity checks.
    /// </summary>
    public Dictionary<string, object> build_all_units_till_cmd_new(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        if(ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "at") == 0)
        {
            return new Dictionary<string, object>()
            {
                {"code", "factory is not in production state"}
            };
        }

        string queue = params_["queue"].ToString();
        int start = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), queue + "_start");
        int count = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), queue + "_end") - start;
        int finishCount = 1;
        int index;
        
        for (int i = 0; i < count; i ++)
        {
            index = start + i;
            finishCount += ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), queue + "_" + index + "counter");
        }
        
        int currentTime = int.Parse(cmd["at"].ToString());
        params_["section"] = "actions";
        params_["class"] = "new_factory";
        params_["state"] = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "state");
        
        for(int i = 0; i < finishCount; i ++)
        {
            params_["name"] = "on_finish_one_unit";
            
            if(ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "at") == 0 || currentTime < ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "at"))
            {
                break;
            }
            
            cmd["at"] = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "at");
            Dictionary<string, object> result = execute_action(params_, cmd, item);
            
            if(result != null)
            {
                cmd["at"] = currentTime;
                return result;
            }
        }

        cmd["at"] = currentTime;
        return null;
    }

    /// <summary>
    /// Moves unit_count units of unit_class out of factory storage, decrementing
    /// factory_units/&lt;factory&gt;/&lt;unit_class&gt; and its total, and counts each under
    /// reinforce/&lt;factory&gt;/&lt;unit_class&gt;. Nothing happens when the world has no
    /// factory_units section.
    /// </summary>
    public Dictionary<string, object> reinforce_factory_units(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        if(ClassSingleton<LibModel>.get.world.ContainsKey("factory_units"))
        {
            List<string> keys = new List<string>();

            foreach(KeyValuePair<string, object> pair_0 in ClassSingleton<LibModel>.get.world["factory_units"] as Dictionary<string, object>)
            {
                keys.Add(pair_0.Key);
            }

            string unit_class_name = params_["unit_class"].ToString();
            int unit_count = int.Parse(params_["unit_count"].ToString());
            int unit_class = ClassSingleton<LibModel>.get.Get("user", "upgrades", unit_class_name);
            
            Dictionary<string, object> prms = new Dictionary<string, object>();
            prms.Clear();
            prms["p1"] = "units";
            prms["p2"] = unit_class;
            prms["p3"] = "HousingSpace";
            prms["name"] = "housing_space";
            
            // Reads the unit's housing space, buffs applied, into cmd["housing_space"], which is
            // then subtracted from a factory's total per unit moved.
            Dictionary<string, object> result_0 = read_config(prms, cmd, item);
                
            if (result_0 != null && result_0.Count > 0)
            {
                return result_0;
            }

            int housingSpace = (int)DictionaryUtils.GetValueOrDefault<string, object>(cmd, "housing_space", 0);

            // Ordinal sorting gives the same factory order on every run, which the stored rotation
            // index depends on.
            keys.Sort(StringComparer.Ordinal);

            // Mode 1, the default, takes from the first factory holding the unit, starting from
            // the rotated position. Higher modes take from the factory with the largest total
            // among those holding it, and the first one in rotation order wins a tie.
            int distributionMode = (int)DictionaryUtils.GetValueOrDefault<string, object>(cmd, "smooth_units_distribution", 1);
            for(int j = 0; j < unit_count; j ++)
            {
                int start = ClassSingleton<LibModel>.get.Get("user", "stats", "units_spent_count");
                int factory_index = 0;
                int max_count = int.MinValue;
                string max_factory = string.Empty;
                int max_factory_count = int.MinValue;

                // Example for mode 1: factories [a, b, c], stored start 1 and only b holding the
                // unit: b gives one and the stored start becomes 2.
                for(int i = 0; i < keys.Count; i ++)
                {
                    factory_index = (start + i) % keys.Count;
                    string factory_id = keys[factory_index];
                    int count = ClassSingleton<LibModel>.get.Get("factory_units", factory_id, unit_class_name);

                    if (count > 0)
                    {
                        int total_count = ClassSingleton<LibModel>.get.Get("factory_units", factory_id, "total");

                        if(distributionMode == 1)
                        {
                            ClassSingleton<LibModel>.get.Set("factory_units", factory_id, unit_class_name, count - 1);
                            ClassSingleton<LibModel>.get.Set("factory_units", factory_id, "total", total_count - housingSpace);

                            int count2 = ClassSingleton<LibModel>.get.Get("reinforce", factory_id, unit_class_name);

                            ClassSingleton<LibModel>.get.Set("reinforce", factory_id, unit_class_name, count2 + 1);
                            break;
                        } else
                        {
                            if (total_count > max_count)
                            {
                                max_count = total_count;
                                max_factory = factory_id;
                                max_factory_count = count;
                            }
                        }
                    }
                }

                if (distributionMode > 1 && !string.IsNullOrEmpty(max_factory))
                {
                    ClassSingleton<LibModel>.get.Set("factory_units", max_factory, unit_class_name, max_factory_count - 1);
                    ClassSingleton<LibModel>.get.Set("factory_units", max_factory, "total", max_count - housingSpace);
                    int count2 = ClassSingleton<LibModel>.get.Get("reinforce", max_factory, unit_class_name);

                    ClassSingleton<LibModel>.get.Set("reinforce", max_factory, unit_class_name, count2 + 1);
                }

                // Saves the next rotation position in user/stats/units_spent_count. When the loop
                // scans every factory without a break, as in higher modes or when none holds the
                // unit, the position stays where it was.
                start = (factory_index + 1) % keys.Count;
                ClassSingleton<LibModel>.get.Set("user", "stats", "units_spent_count", start);
            }
            return null;
        }
        return null;
    }
    
    /// <summary>
    /// Removes one unit from a production queue by position and reports its type in cmd under
    /// out_2. Index 0 refers to the unit in production and only reports it, setting out_1 to 1. A
    /// positive index counts units across slot counters, 1-based, so with slots [5 x2, 7 x3] index
    /// 3 removes one 7 and leaves [5 x2, 7 x2].
    /// </summary>
    public Dictionary<string, object> remove_from_queue(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        string queue = params_["queue"].ToString();
        int start = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), queue + "_start");
        int end = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), queue + "_end");

        cmd["unit_type"] = 0;

        int index = int.Parse(params_["index"].ToString());

        if(index == 0)
        {
            cmd[params_["out_1"].ToString()] = 1;
            params_["p1"] = "user";
            params_["p2"] = "upgrades";
            params_["p3"] = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "out");
            params_["name"] = params_["out_2"].ToString();
            
            Dictionary<string, object> result = read_model(params_, cmd, item);

            if(result != null)
            {
                return result;
            }
        } else
        {
            cmd[params_["out_1"].ToString()] = 0;
            int count = end - start;
            int unit_index = 0;
            int finish_index = -1;
            int current_index = 0;

            for(int i = 0; i < count; i ++)
            {
                unit_index = start + i;
                current_index += ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), queue + "_" + unit_index + "counter");

                // Stops at the first slot whose running total reaches the index; an index beyond
                // all queued units leaves finish_index at -1.
                if (current_index >= index)
                {
                    finish_index = i;
                    break;
                }
            }
            
            if(finish_index < 0)
            {
                Dictionary<string, object> result_ = new Dictionary<string, object>();
                
                result_.Add("code", "incorrect index");
                
                return result_;
            }
            
            int finish_index_2 = start + finish_index;
            
            params_["p1"] = "user";
            params_["p2"] = "upgrades";
            params_["p3"] = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), queue + "_" + finish_index_2);
            params_["name"] = params_["out_2"].ToString();
            
            Dictionary<string, object> result2 = read_model(params_, cmd, item);

            if(result2 != null && result2.Count > 0)
            {
                return result2;
            }
        
            int unitCount = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), queue + "_" + finish_index_2 + "counter");
            
            if(unitCount == 0)
            {
                Dictionary<string, object> result_ = new Dictionary<string, object>();
                
                result_.Add("code", "incorrect index");
                
                return result_;
            }
            
            if(unitCount > 1)
            {
                ClassSingleton<LibModel>.get.Set("map", cmd["object_id"].ToString(), queue + "_" + finish_index_2 + "counter", unitCount - 1);
            }
            else
            {
                // The slot's last unit is being removed, so every slot from it up to end takes the
                // contents of the next one, closing the gap. The slot at end is then cleared and
                // end drops by one.
                for(int i = finish_index_2; i < start + count; i ++)
                {
                    int unitType = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), queue + "_" + (i + 1));

                    ClassSingleton<LibModel>.get.Set("map", cmd["object_id"].ToString(), queue + "_" + i, unitType);

                    unitCount = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), queue + "_" + (i + 1) + "counter");
                    ClassSingleton<LibModel>.get.Set("map", cmd["object_id"].ToString(), queue + "_" + i + "counter", unitCount);
                }
                
                index = count + start;

                ClassSingleton<LibModel>.get.Set("map", cmd["object_id"].ToString(), queue + "_" + index, 0);
                ClassSingleton<LibModel>.get.Set("map", cmd["object_id"].ToString(), queue + "_end", end - 1);
            }
        }
        return null;
    }
    
    /// <summary>
    /// Completes each energy recharge of the current ship whose stored time has come, running
    /// actions.ship.&lt;state&gt;.on_finish_one_energy at most "recharges" times. Unlike
    /// finish_recharge_now, neither the stored time nor cmd["at"] is moved here; the loop stops
    /// once the next recharge lies after the command time.
    /// </summary>
    public Dictionary<string, object> recharge_till_cmd(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        if(ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "at") == 0)
        {
            Dictionary<string, object> result_ = new Dictionary<string, object>();
            
            result_.Add("code", "ship is not in recharging state");
            
            return result_;
        }

        Dictionary<string, object> result = null;
        int currentTime = int.Parse(cmd["at"].ToString());

        params_["section"] = "actions";
        params_["class"] = "ship";
        params_["state"] = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "state");
        params_["name"] = "on_finish_one_energy";

        int count = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "recharges");

        for (int i = 0; i < count; i ++)
        {
            if (ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "at") > currentTime)
            {
                break;
            }

            result = execute_action(params_, cmd, item);
            
            if(result != null)
            {
                return result;
            }
        }
        
        return null;
    }

    /// <summary>
    /// Completes every recharge immediately: each time the stored finish time is set to the command
    /// time, after the skipped difference is added to cmd["total_time"]. Example: stored 1300 with
    /// command 1000 adds 300.
    /// </summary>
    public Dictionary<string, object> finish_recharge_now(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        if(ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "at") == 0)
        {
            Dictionary<string, object> result_ = new Dictionary<string, object>();
            
            result_.Add("code", "ship is not in recharging state");
            
            return result_;
        }
        
        Dictionary<string, object> result = null;
        int currentTime = int.Parse(cmd["at"].ToString());

        params_["section"] = "actions";
        params_["class"] = "ship";
        params_["state"] = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "state");
        params_["name"] = "on_finish_one_energy";

        int count = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "recharges");
        int totalTime = 0;
        for (int i = 0; i < count; i ++)
        {
            totalTime += ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "at") - currentTime;
            ClassSingleton<LibModel>.get.Set("map", cmd["object_id"].ToString(), "at", currentTime);
            result = execute_action(params_, cmd, item);
            
            if(result != null)
            {
                return result;
            }
        }

        cmd["total_time"] = totalTime;

        return null;
    }

    /// <summary>
    /// Posts the achievement named by cmd["quest_id"], which must be present; skipped in DryMode.
    /// </summary>
    public Dictionary<string, object> post_achievement(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        if(ClassSingleton<LibModel>.get.DryMode == false)
        {
            MonoSingleton<SocialAPI>.get.post_achievement(cmd["quest_id"].ToString());
        }
        return null;
    }
    
    /// <summary>
    /// cmd must hold all five token keys, since each is read with the indexer. For each non-empty
    /// one, the existing tokens/&lt;platform&gt; entry is removed and the token is stored as a key
    /// with value 1.
    /// </summary>
    public Dictionary<string, object> save_social_tokens(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        string ios_token = cmd["ios_token"].ToString();
        string android_token = cmd["android_token"].ToString();
        string fb_token = cmd["fb_token"].ToString();
        string amazon_token = cmd["amazon_token"].ToString();
        string wp8_token = cmd["wp8_token"].ToString();
        // make_changes is unboxed as int and must equal 1 to be passed to RemoveKey as true.
        bool makeChanges = (int)DictionaryUtils.GetValueOrDefault<string, object>(cmd, "make_changes", 0) == 1;

        if (!string.IsNullOrEmpty(ios_token)) {
            fxLog.Debug(this, "Sending ios token");
            ClassSingleton<LibModel>.get.RemoveKey("tokens", "ios", string.Empty, makeChanges);
            ClassSingleton<LibModel>.get.Set("tokens", "ios", ios_token, 1);
        }

        if (!string.IsNullOrEmpty(android_token)) {
            fxLog.Debug(this, "Sending android token");
            ClassSingleton<LibModel>.get.RemoveKey("tokens", "android", string.Empty, makeChanges);
            ClassSingleton<LibModel>.get.Set("tokens", "android", android_token, 1);
        }

        if (!string.IsNullOrEmpty(fb_token)) {
            fxLog.Debug(this, "Sending fb token");
            ClassSingleton<LibModel>.get.RemoveKey("tokens", "fb", string.Empty, makeChanges);
            ClassSingleton<LibModel>.get.Set("tokens", "fb", fb_token, 1);
        }

        if (!string.IsNullOrEmpty(amazon_token)) {
            fxLog.Debug(this, "Sending amazon token");
            ClassSingleton<LibModel>.get.RemoveKey("tokens", "amazon", string.Empty, makeChanges);
            ClassSingleton<LibModel>.get.Set("tokens", "amazon", amazon_token, 1);
        }

        if(!string.IsNullOrEmpty(wp8_token)) {
            fxLog.Debug(this, "Sending wp8 token");
            ClassSingleton<LibModel>.get.RemoveKey("tokens", "wp8", string.Empty, makeChanges);
            ClassSingleton<LibModel>.get.Set("tokens", "wp8", wp8_token, 1);
        }
        
        return null;
    }
    
    public Dictionary<string, object> url_processor(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        return null;
    }

    public Dictionary<string, object> delayed_stats(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        return null;
    }

    public Dictionary<string, object> apply_skip_tutorial_modifier(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        return null;
    }
    
    /// <summary>
    /// Builds one Stat from the parameters and sends it, outside DryMode. Missing values default to
    /// empty strings and v to 0, and the as string casts turn non-string values into null.
    /// </summary>
    public Dictionary<string, object> stats(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        if(ClassSingleton<LibModel>.get.DryMode == false)
        {
            string section = DictionaryUtils.GetValueOrDefault<string, object>(params_, "section", string.Empty) as string;
            string type = DictionaryUtils.GetValueOrDefault<string, object>(params_, "type", string.Empty) as string;
            string subtype = DictionaryUtils.GetValueOrDefault<string, object>(params_, "subtype", string.Empty) as string;
            string name = DictionaryUtils.GetValueOrDefault<string, object>(params_, "name", string.Empty) as string;
            string data = DictionaryUtils.GetValueOrDefault<string, object>(params_, "data", string.Empty) as string;
            int v = int.Parse(DictionaryUtils.GetValueOrDefault<string, object>(params_, "v", 0).ToString());
            string flags = DictionaryUtils.GetValueOrDefault<string, object>(params_, "flags", string.Empty) as string;

            List<StatFlag> list = new List<StatFlag>();

            // flags is a comma-separated list. Each entry is converted to StatFlag; one that fails
            // the conversion is logged and left out, and an empty list is passed as null.
            if(string.IsNullOrEmpty(flags) == false)
            {
                string[] flags_Array = flags.Split(new char[]{','});
                
                foreach(string flag in flags_Array)
                {
                    try
                    {
                        list.Add((StatFlag)flag);
                    }
                    catch(InvalidCastException error)
                    {
                        fxLog.Error(this, "Error casting flag: " + flag);
                        fxLog.Error(error);
                    }
                }
            }

            Stat stat = new Stat(section, type, subtype, name, v, data, list.Count > 0 ? list : null);
            
            MonoSingleton<StatUtils>.get.sendOneByFlag(stat);
        }
        
        return null;
    }
    
    /// <summary>
    /// Stores value in cmd under params_["name"] when check_value lies within min and max, both
    /// inclusive: check 5 with range 1 to 10 writes, 11 does not. A value that parses as int is
    /// stored as an int, otherwise the original object.
    /// </summary>
    public Dictionary<string, object> set_if_in_range(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
    
        int check_value = int.Parse(params_["check_value"].ToString());
    
        if(check_value <= int.Parse(params_["max"].ToString()) && check_value >= int.Parse(params_["min"].ToString()))
        {
            int val = 0;
            if(int.TryParse(params_["value"].ToString(), out val))
            {
                cmd[params_["name"].ToString()] = val;
            }
            else
            {
                cmd[params_["name"].ToString()] = params_["value"];
            }
        }
        return null;
    }

    public Dictionary<string, object> connect_referrer(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        return null;
    }
    
    /// <summary>
    /// Copies element index of the array into cmd; an index at or past the end returns "bad
    /// action".
    /// </summary>
    public Dictionary<string, object> array_value(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        System.Collections.IList array = params_["array"] as System.Collections.IList;
        int index = int.Parse(params_["index"].ToString());
        
        if(index < array.Count)
        {
            cmd[params_["name"].ToString()] = array[index];
        } else
        {
            Dictionary<string, object> return_ = new Dictionary<string, object>();
            return_.Add("code", "bad action");

            return return_;
        }
        
        return null;
    }

    /// <summary>
    /// Runs the named action chain from params_ (section, class, state, name) once for each map
    /// object that passes the filters, stopping at the first non-empty error. Each run gets a new
    /// cmd holding only object_id, object_code and the outer "at", and the object's config item, so
    /// values stored during those runs do not reach the outer cmd.
    /// </summary>
    public Dictionary<string, object> iterate_map_objects(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        List<string> codes = new List<string>();
        string code_filter = DictionaryUtils.GetValueOrDefault<string, object>(params_, "code_filter", string.Empty).ToString();

        if (string.IsNullOrEmpty(code_filter) == false)
        {
            codes.Add(code_filter);
        }

        string class_name_filter = DictionaryUtils.GetValueOrDefault<string, object>(params_, "class_name_filter", string.Empty).ToString();
        if(string.IsNullOrEmpty(class_name_filter) == false)
        {
            // Codes for the class name are added to any code_filter. If neither gives a code, the
            // list stays empty and no code filtering happens.
            List<string> list = DictionaryUtils.GetValueOrDefault<string, List<string>>(MonoSingleton<Config>.get.classToCode, class_name_filter, null);

            if(list != null)
            {
                codes.AddRange(list);
            }
        }

        string class_id_filter = DictionaryUtils.GetValueOrDefault<string, object>(params_, "class_id_filter", string.Empty).ToString();
        string state_filter = DictionaryUtils.GetValueOrDefault<string, object>(params_, "state_filter", string.Empty).ToString();
        Dictionary<string, object> models = DictionaryUtils.GetValueOrDefault<string, object>(ClassSingleton<LibModel>.get.world, "map", null) as Dictionary<string, object>;

        if (models == null)
        {
            return null;
        }

        foreach (KeyValuePair<string, object> pair_0 in models)
        {
            int state = ClassSingleton<LibModel>.get.Get("map", pair_0.Key, "state");

            if(string.IsNullOrEmpty(state_filter) == false)
            {
                // The state filter compares the integer state's string form, so "2" matches state
                // 2.
                if (state.ToString() != state_filter)
                {
                    continue;
                }
            }

            int code = ClassSingleton<LibModel>.get.Get("map", pair_0.Key, "code");
            Dictionary<string, object> item_ = LibProcessor.GetConfigItemByCode(code);

            // The class filter applies only when the object's config item is found, so an object
            // without one is not excluded here.
            if (string.IsNullOrEmpty(class_id_filter) == false && item_ != null && DictionaryUtils.GetValueOrDefault<string, object>(item_, "class_id", string.Empty).ToString() != class_id_filter)
            {
                continue;
            }

            if (codes.Count > 0 && codes.Contains(code.ToString()) == false)
            {
                continue;
            }

            Dictionary<string, object> params__ = new Dictionary<string, object>();
            params__.Add("object_id", pair_0.Key);
            params__.Add("object_code", code);
            params__.Add("at", DictionaryUtils.GetValueOrDefault<string, object>(cmd, "at", 0));

            Dictionary<string, object> item2 = MonoSingleton<Config>.get.Value<Dictionary<string, object>>(new string[] {"items", code.ToString()});

            // Objects without an items entry in Config are skipped rather than run with a null
            // item.
            if (item2 == null)
            {
                continue;
            }

            Dictionary<string, object> return_ = execute_action(params_, params__, item2);

            // An empty dictionary counts as success, like null.
            if (return_ != null && return_.Count > 0)
            {
                return return_;
            }
        }
        return null;
    }

    /// <summary>
    /// Weighted pick: the array holds weights and the first index whose running total exceeds
    /// roll_value is stored. Example: weights [50, 30, 20] with roll 65 passes 50 and stops at 80,
    /// storing 1. A roll at or above the weight total stores nothing.
    /// </summary>
    public Dictionary<string, object> get_index_by_roll(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        System.Collections.IList array = params_["array"] as System.Collections.IList;
        
        int roll_value = int.Parse(params_["roll_value"].ToString());
        int left = 0;
        int index = 0;
        
        for(int i = 0; i < array.Count; i ++)
        {
            left += int.Parse(array[i].ToString());
            
            if(roll_value < left)
            {
                cmd[params_["name"].ToString()] = index;
                break;
            }
            
            index ++;
        }

        return null;
    }

    /// <summary>
    /// Sums the array's elements, each parsed as int, into cmd under params_["name"]; an empty
    /// array stores 0.
    /// </summary>
    public Dictionary<string, object> get_array_sum(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        System.Collections.IList array = params_["array"] as System.Collections.IList;
        int sum = 0;

        for (int i = 0; i < array.Count; i++)
        {
            sum += int.Parse(array[i].ToString());
        }

        cmd[params_["name"].ToString()] = sum;
        return null;
    }

    /// <summary>
    /// Compares target_version with this build's VERSION_NUMBER. _more passes when the client is
    /// newer than the target, so target 100 with client 120 passes, and the other ordering
    /// operators follow the same reading. A missing operator means equality.
    /// </summary>
    public Dictionary<string, object> check_client_version(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        string actionOnParams = DictionaryUtils.GetValueOrDefault<string, object>(params_, "operator", string.Empty).ToString();
        bool raise_error = false;
        int client_version = BuildSettings.VERSION_NUMBER;

        // A build whose VERSION_NUMBER equals this constant skips the comparison and passes.
        if (client_version == 14878)
        {
            return null;
        }

        if(string.IsNullOrEmpty(actionOnParams) || actionOnParams == CheckParamOperators._equal.ToString())
        {
            if (int.Parse(params_["target_version"].ToString()) != client_version)
            {
                raise_error = true;
            }
        }
        else if(actionOnParams == CheckParamOperators._not_equal.ToString())
        {
            if(int.Parse(params_["target_version"].ToString()) == client_version)
            {
                raise_error = true;
            }
        }
        else if (actionOnParams == CheckParamOperators._more.ToString())
        {
            if (int.Parse(params_["target_version"].ToString()) >= client_version)
            {
                raise_error = true;
            }
        }
        else if (actionOnParams == CheckParamOperators._less.ToString())
        {
            if (int.Parse(params_["target_version"].ToString()) <= client_version)
            {
                raise_error = true;
            }
        }
        else if (actionOnParams == CheckParamOperators._more_equal.ToString())
        {
            if (int.Parse(params_["target_version"].ToString()) > client_version)
            {
                raise_error = true;
            }
        }
        else if (actionOnParams == CheckParamOperators._less_equal.ToString())
        {
            if (int.Parse(params_["target_version"].ToString()) < client_version)
            {
                raise_error = true;
            }
        }

        if (raise_error == true)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();

            result.Add("code", params_["error_message"]);
            result.Add("target_version", params_["target_version"]);
            result.Add("actual", client_version);

            return result;
        }
        return null;
    }
    
    public Dictionary<string, object> get_client_platform(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        // Stores the platform enum as its int value, so later modifiers can compare it with
        // numeric config values.
        cmd[params_["name"].ToString()] = (int)PlatformHelper.currentPlatform();
        return null;
    }
    
    /// <summary>
    /// Connects to Facebook without a dialog; skipped in DryMode.
    /// </summary>
    public Dictionary<string, object> fb_login(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        if(ClassSingleton<LibModel>.get.DryMode)
        {
            return null;
        }
        
        MonoSingleton<SocialConnectionHelper>.get.ConnectToFacebookWithoutDialog();
        return null;
    }
    
    /// <summary>
    /// Offers to install the messenger app when the message dialog is not available; skipped in
    /// DryMode.
    /// </summary>
    public Dictionary<string, object> check_fb_messenger(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        if(ClassSingleton<LibModel>.get.DryMode)
        {
            return null;
        }
        
        if(!MonoSingleton<SocialAPI>.get.CanPresentMessageDialog())
        {
            MonoSingleton<SocialAPI>.get.InstallFBMessenger();
        }
        return null;
    }
    
    /// <summary>
    /// Fails with a code when the message dialog cannot be shown but the messenger URL scheme can
    /// be opened. This one also runs in DryMode.
    /// </summary>
    public Dictionary<string, object> check_messenger(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {

        if(!MonoSingleton<SocialAPI>.get.CanPresentMessageDialog() && Etcetera.canOpenURL("fb-messenger://"))
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            result.Add("code", "check_messender_false");
            
            return result;
        }
        return null;
    }
    
    /// <summary>
    /// Connects to the GC social service without a dialog; skipped in DryMode.
    /// </summary>
    public Dictionary<string, object> gc_login(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        if (ClassSingleton<LibModel>.get.DryMode)
        {
            return null;
        }
        
        MonoSingleton<SocialConnectionHelper>.get.ConnectToGCWithoutDialog();
        return null;
    }

    public Dictionary<string, object> gps_login (Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        if (ClassSingleton<LibModel>.get.DryMode) {
            return null;
        }

        MonoSingleton<SocialConnectionHelper>.get.ConnectToGCWithoutDialog();
        return null;
    }



    /// <summary>
    /// The share and invite handlers below act only outside DryMode and only when the matching
    /// social connection is present.
    /// </summary>
    public Dictionary<string, object> share_gc_ingame(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        if(ClassSingleton<LibModel>.get.DryMode)
        {
            return null;
        }

        if (MonoSingleton<SocialConnectionHelper>.get.CheckConnection(SocialType.gc))
        {
            MonoSingleton<SocialAPI>.get.GCShareInGame();
        }
        return null;
    }
    
    public Dictionary<string, object> invite_fb_dialog(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        if(ClassSingleton<LibModel>.get.DryMode)
        {
            return null;
        }

        if (MonoSingleton<SocialConnectionHelper>.get.CheckConnection(SocialType.fb))
        {
            MonoSingleton<SocialAPI>.get.fbInviteDialog();
        }
        return null;
    }

    public Dictionary<string, object> invite_gps_dialog(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        if(ClassSingleton<LibModel>.get.DryMode)
        {
            return null;
        }

        // The invite is sent only through the Android implementation; on other implementations an
        // error is logged.
        if(MonoSingleton<SocialConnectionHelper>.get.CheckConnection(SocialType.gc))
        {
            if (MonoSingleton<SocialAPI>.get.SocialAPIImpl is SocialAPI_Android)
            {
                (MonoSingleton<SocialAPI>.get.SocialAPIImpl as SocialAPI_Android).sendGPSGift("invite", GlobalConstants.ShareStrings.GPSInviteGiftMessage);
            }
            else
            {
                fxLog.Error(this, "Trying to use google api not on android");
            }
        }
        return null;
    }
    
    public Dictionary<string, object> share_fb_ingame(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        if(ClassSingleton<LibModel>.get.DryMode)
        {
            return null;
        }
        
        if(MonoSingleton<SocialConnectionHelper>.get.CheckConnection(SocialType.fb))
        {
            MonoSingleton<SocialAPI>.get.FbShareInGame();
        }
        return null;
    }
    
    public Dictionary<string, object> share_game_gc_dialog(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        if(ClassSingleton<LibModel>.get.DryMode)
        {
            return null;
        }
        
        if(MonoSingleton<SocialConnectionHelper>.get.CheckConnection(SocialType.gc))
        {
            MonoSingleton<SocialAPI>.get.gcShareGameDialog();
        }
        return null;
    }

    public Dictionary<string, object> share_game_fb_dialog(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        if(ClassSingleton<LibModel>.get.DryMode)
        {
            return null;
        }
        
        if(MonoSingleton<SocialConnectionHelper>.get.CheckConnection(SocialType.fb))
        {
            MonoSingleton<SocialAPI>.get.fbShareGameDialog();
        }
        return null;
    }
    
    /// <summary>
    /// Opens the shop at the category named by p1, parsed case-insensitively into ShopCategory.
    /// Nothing opens unless the active tool is a MainBuilderTool, and an unknown name throws inside
    /// the try and is logged.
    /// </summary>
    public Dictionary<string, object> open_shop_category(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        if(ClassSingleton<LibModel>.get.DryMode)
        {
            return null;
        }
        
        try 
        {
            if (string.IsNullOrEmpty(params_["p1"].ToString()))
            {
                return null;
            }
            ShopCategory category = (ShopCategory)Enum.Parse(typeof(ShopCategory), params_["p1"].ToString(), true);

            if (MonoSingleton<App>.isInstantinated) {
                if (MonoSingleton<App>.get.CityMapView != null) {
                        if (MonoSingleton<App>.get.CityMapView.ActiveTool != null) {
                        if (MonoSingleton<App>.get.CityMapView.ActiveTool is MainBuilderTool)
                        {
                            (MonoSingleton<App>.get.CityMapView.ActiveTool as MainBuilderTool).OpenShopCategory(category, -1);
                        }
                    }
                }
            }
        } catch (Exception error)
        {
            fxLog.Error(error);
        }

        return null;
    }
    
    /// <summary>
    /// Opens the battle defence history through the MainBuilderTool when that is the active tool;
    /// skipped in DryMode.
    /// </summary>
    public Dictionary<string, object> open_battle_history(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        if(ClassSingleton<LibModel>.get.DryMode)
        {
            return null;
        }

        if (MonoSingleton<App>.isInstantinated) {
            if (MonoSingleton<App>.get.CityMapView != null) {
                    if (MonoSingleton<App>.get.CityMapView.ActiveTool != null) {
                    if (MonoSingleton<App>.get.CityMapView.ActiveTool is MainBuilderTool)
                    {
                        (MonoSingleton<App>.get.CityMapView.ActiveTool as MainBuilderTool).OnBattleDefence();
                    }
                }
            }
        }

        return null;
    }
    
    /// <summary>
    /// Opens the friends form through the MainBuilderTool when that is the active tool; exceptions
    /// are logged rather than passed up.
    /// </summary>
    public Dictionary<string, object> open_friends_form(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        if(ClassSingleton<LibModel>.get.DryMode)
        {
            return null;
        }
        
        try 
        {
            if (MonoSingleton<App>.isInstantinated) {
                if (MonoSingleton<App>.get.CityMapView != null) {
                    if (MonoSingleton<App>.get.CityMapView.ActiveTool != null) {
                        if (MonoSingleton<App>.get.CityMapView.ActiveTool is MainBuilderTool)
                        {
                            (MonoSingleton<App>.get.CityMapView.ActiveTool as MainBuilderTool).OpenFriendsForm();
                        }
                    }
                }
            }
        } catch (Exception error)
        {
            fxLog.Error(error);
        }
        
        return null;
    }

    /// <summary>
    /// Opens the login check through the MainBuilderTool when that is the active tool; exceptions
    /// are logged rather than passed up.
    /// </summary>
    public Dictionary<string, object> name_base(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item) {
        if(ClassSingleton<LibModel>.get.DryMode)
        {
            return null;
        }
        
        try 
        {
            if (MonoSingleton<App>.isInstantinated) {
                if (MonoSingleton<App>.get.CityMapView != null) {
                    if (MonoSingleton<App>.get.CityMapView.ActiveTool != null) {
                        if (MonoSingleton<App>.get.CityMapView.ActiveTool is MainBuilderTool)
                        {
                            (MonoSingleton<App>.get.CityMapView.ActiveTool as MainBuilderTool).OpenLoginCheck();
                        }
                    }
                }
            }
        } catch (Exception error)
        {
            fxLog.Error(error);
        }
        
        return null;
    }

    /// <summary>
    /// The squad, donation and server-request handlers below that only return null leave the chain
    /// running without changing anything.
    /// </summary>
    public Dictionary<string, object> squad_get_info(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        return null;
    }

    public Dictionary<string, object> squad_search(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        return null;
    }

    public Dictionary<string, object> squad_send_request(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        return null;
    }

    public Dictionary<string, object> squad_join_open(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        return null;
    }
    
    public Dictionary<string, object> squad_leave(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        return null;
    }

    public Dictionary<string, object> squad_create(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        return null;
    }

    public Dictionary<string, object> squad_change_settings(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        return null;
    }

    public Dictionary<string, object> squad_change_role(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        return null;
    }

    public Dictionary<string, object> squad_make_commander(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        return null;
    }

    public Dictionary<string, object> squad_make_sergeant(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        return null;
    }

    public Dictionary<string, object> squad_kick(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        return null;
    }

    public Dictionary<string, object> squad_find_to_join(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        return null;
    }

    public Dictionary<string, object> squad_make_recruit(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        return null;
    }

    public Dictionary<string, object> squad_accept_invite(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        return null;
    }

    public Dictionary<string, object> squad_reject_invite(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        return null;
    }
    
    public Dictionary<string, object> donate_to_recipient(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        return null;
    }
    
    public Dictionary<string, object> squad_invite_friend(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        return null;
    }
    
    public Dictionary<string, object> sfs_drop_request(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        return null;
    }
    
    public Dictionary<string, object> sfs_create_request(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        return null;
    }

    public Dictionary<string, object> save_transaction(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        return null;
    }
    
    /// <summary>
    /// Sends a donation request from cmd's message and req_timeout, the latter unboxed as int. It
    /// fails with "server is not available" when the chat service is missing or unavailable, and
    /// does so even in DryMode, which is checked only afterwards. The free space sent is the squad
    /// donate limit minus the current army housing space.
    /// </summary>
    public Dictionary<string, object> sfs_create_request_client(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        if(MonoSingleton<SmartFoxManager>.isInstantinated == false || MonoSingleton<SmartFoxManager>.get.isSquadChatAvailable() == false)
        {
            Dictionary<string, object> return_ = new Dictionary<string, object>();
            return_.Add("code", "server is not available");
            
            return return_;
        }
        
        if(ClassSingleton<LibModel>.get.DryMode == true)
        {
            return null;
        }
        
        string message = cmd["message"].ToString();
        int total_donate_limit = SquadBuilderMapObject.SquadDonateLimit();
        int current_housing_space = SquadBuilderMapObject.SquadCurrentArmyHousingSpace();
        int req_timeout = (int)cmd["req_timeout"];
        
        MonoSingleton<SmartFoxManager>.get.SendCreateNewDonateRequest(message, total_donate_limit, total_donate_limit - current_housing_space, ConfigConstants.one_user_donate_limit, req_timeout);

        return null;
    }

    public Dictionary<string, object> sfs_set_force_request(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        return null;
    }
    
    public Dictionary<string, object> sfs_set_force_request_client(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        return null;
    }

    /// <summary>
    /// Opens squad info for a numeric squad_id as a child of the tool returned by
    /// GetLatestChildOrOurself. A non-numeric id or a missing MainBuilderTool does nothing.
    /// </summary>
    public Dictionary<string, object> open_squad_info(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        if(ClassSingleton<LibModel>.get.DryMode == true)
        {
            return null;
        }

        string m_SquadId = DictionaryUtils.GetValueOrDefault<string, object>(params_, "squad_id", string.Empty).ToString();

        int squadId;
        if (!int.TryParse(m_SquadId, out squadId))
        {
            return null;
        }

        if (MonoSingleton<App>.isInstantinated)
        {
            if (MonoSingleton<App>.get.CityMapView != null)
            {
                MainBuilderTool mainBuilderTool = MonoSingleton<App>.get.CityMapView.ActiveTool as MainBuilderTool;

                if (mainBuilderTool != null)
                {
                    ToolBase baseTool = mainBuilderTool.GetLatestChildOrOurself();
                    SquadInfoTool squadInfoTool = new SquadInfoTool(baseTool.GetToolView(), null, squadId, FormSquadInfo.Mode.View, FormSquadInfo.ContentType.Members);

                    squadInfoTool.SetupTool();
                    baseTool.AddChildTool(squadInfoTool);
                }
            }
        }
        return null;
    }
        
    /// <summary>
    /// Invokes a parameterless method by name on the active tool, only in the Builder app state and
    /// outside DryMode.
    /// </summary>
    public Dictionary<string, object> invoke_tool_method_no_prms(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        if(ClassSingleton<LibModel>.get.DryMode == true)
        {
            return null;
        }

        string methodName = DictionaryUtils.GetValueOrDefault<string, object>(params_, "method", string.Empty).ToString();

        if (string.IsNullOrEmpty(methodName))
        {
            return null;
        }

        if (MonoSingleton<App>.isInstantinated && MonoSingleton<App>.get.AppState == AppState.Builder)
        {
            if(MonoSingleton<App>.get.CityMapView != null)
            {
                if (MonoSingleton<App>.get.CityMapView.ActiveTool != null)
                {
                    MonoSingleton<App>.get.CityMapView.ActiveTool.InvokeMethodNoParams(methodName);
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Selects a map object and optionally highlights and clicks one of its actions, only in the
    /// Builder state with a MainBuilderTool active.
    /// </summary>
    public Dictionary<string, object> select_obj_and_action(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        if (ClassSingleton<LibModel>.get.DryMode == true)
        {
            return null;
        }

        if (MonoSingleton<App>.isInstantinated && MonoSingleton<App>.get.AppState == AppState.Builder)
        {
            if (MonoSingleton<App>.get.CityMapView != null)
            {
                MainBuilderTool mainBuilderTool = MonoSingleton<App>.get.CityMapView.ActiveTool as MainBuilderTool;
                if (mainBuilderTool == null)
                {
                    return null;
                }

                // select the object, id will be preffered if both id and code are given.
                int objId = int.Parse(DictionaryUtils.GetValueOrDefault<string, object>(params_, "obj_id", 0).ToString());
                // The lookups are tried in order, and a zero value means not given, so class is
                // used only without an id and code only without both.
                MapObject mapObject = null;
                if (objId != 0)
                {
                    mapObject = MonoSingleton<App>.get.CityMapView.FindObjectById(objId);
                }
                else
                {
                    int objClass = int.Parse(DictionaryUtils.GetValueOrDefault<string, object>(params_, "obj_class", 0).ToString());
                    if (objClass != 0)
                    {
                        mapObject = MonoSingleton<App>.get.CityMapView.FindFirstObjectByClass(objClass);
                    }
                    else
                    {
                        int objCode = int.Parse(DictionaryUtils.GetValueOrDefault<string, object>(params_, "obj_code", 0).ToString());
                        if (objCode != 0)
                        {
                            mapObject = MonoSingleton<App>.get.CityMapView.FindFirstObjectByCode(objCode);
                        }
                    }
                }

                if (mapObject == null)
                {
                    return null;
                }

                // The current child tool is removed first so the selection tool added next becomes
                // the child, which is then read back as a SelectObjectTool.
                mainBuilderTool.RemoveChildTool(false);
                mainBuilderTool.AddSelectedTool(mapObject, false, null);

                SelectObjectTool selectionTool = mainBuilderTool.ChildTool as SelectObjectTool;
                if (selectionTool == null)
                {
                    return null;                
                }

                // highlight action if available
                string highlightAction = DictionaryUtils.GetValueOrDefault<string, object>(params_, "highlight_action", string.Empty).ToString();
                if (string.IsNullOrEmpty(highlightAction) == false)
                {
                    selectionTool.HighlightAction(highlightAction);
                }

                // execute the action
                string actionName = DictionaryUtils.GetValueOrDefault<string, object>(params_, "obj_action", 0).ToString();
                if (string.IsNullOrEmpty(actionName))
                {
                    return null;
                }

                selectionTool.ActionClickedHandler(actionName);
            }
        }
        return null;
    }

    public Dictionary<string, object> open_url(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        if (ClassSingleton<LibModel>.get.DryMode == true)
        {
            return null;
        }

        string url = DictionaryUtils.GetValueOrDefault<string, object>(params_, "url", string.Empty).ToString();
        if (string.IsNullOrEmpty(url))
        {
            return null;
        }

        WebUtils.OpenUrl(url);
        
        return null;
    }

    /// <summary>
    /// Pushes a widget on a named form. With tool_name, the chain from the active tool through
    /// ChildTool is searched and the first tool whose runtime type name matches receives it.
    /// Otherwise the active tool does. Both form_name and widget_name are required.
    /// </summary>
    public Dictionary<string, object> push_form_button(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        if (ClassSingleton<LibModel>.get.DryMode == true)
        {
            return null;
        }

        string formName = DictionaryUtils.GetValueOrDefault<string, object>(params_, "form_name", string.Empty).ToString();
        string widgetName = DictionaryUtils.GetValueOrDefault<string, object>(params_, "widget_name", string.Empty).ToString();
        string toolName = DictionaryUtils.GetValueOrDefault<string, object>(params_, "tool_name", string.Empty).ToString();

        if (string.IsNullOrEmpty(formName) || string.IsNullOrEmpty(widgetName))
        {
            return null;
        }

        if (MonoSingleton<App>.isInstantinated && MonoSingleton<App>.get.AppState == AppState.Builder)
        {
            if (MonoSingleton<App>.get.CityMapView != null && MonoSingleton<App>.get.CityMapView.ActiveTool != null)
            {
                if (!string.IsNullOrEmpty(toolName))
                {
                    for (ToolBase tool = MonoSingleton<App>.get.CityMapView.ActiveTool; tool != null; tool = tool.ChildTool)
                    {
                        if (tool.GetType().Name == toolName)
                        {
                            tool.PushFormWidget(formName, widgetName);
                            break;
                        }
                    }
                }
                else
                {
                    MonoSingleton<App>.get.CityMapView.ActiveTool.PushFormWidget(formName, widgetName);
                }
            }
        }
        return null;
    }

    public Dictionary<string, object> mute_player(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        return null;
    }

    /// <summary>
    /// Shows the localized message through the active tool, only in the Builder state and outside
    /// DryMode.
    /// </summary>
    public Dictionary<string, object> show_message_tool(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        if (ClassSingleton<LibModel>.get.DryMode == true)
        {
            return null;
        }

        string message = DictionaryUtils.GetValueOrDefault<string, object>(params_, "message", string.Empty).ToString();
        if (MonoSingleton<App>.isInstantinated && MonoSingleton<App>.get.AppState == AppState.Builder)
        {
            if (MonoSingleton<App>.get.CityMapView != null && MonoSingleton<App>.get.CityMapView.ActiveTool != null)
            {
                MonoSingleton<App>.get.CityMapView.ActiveTool.ShowMessage(L10N.GetLocalizedL10NInfo(message, false), MessageDetailsType.Normal);
            }
        }

        return null;
    }

    public Dictionary<string, object> gpgs_quest_check_sig(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        return null;
    }

    public Dictionary<string, object> gpgs_add_reward_to_inbox(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        return null;
    }

    /// <summary>
    /// Starts match finding through SocialAPI; skipped in DryMode.
    /// </summary>
    public Dictionary<string, object> find_match(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        if (ClassSingleton<LibModel>.get.DryMode == true)
        {
            return null;
        }

        MonoSingleton<SocialAPI>.get.FindMatch();

        return null;
    }

    /// <summary>
    /// Each check result is written to a fixed cmd key, and the file check's key includes the file
    /// name so several files can be checked in one chain.
    /// </summary>
    public Dictionary<string, object> self_check(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        string f = params_["a_file"].ToString();
        cmd["self_check_file_" + f] = SecUtils.checkFile(f, int.Parse(params_["a_start"].ToString()), int.Parse(params_["a_len"].ToString()));
        return null;
    }

    public Dictionary<string, object> self_check_detect_changes(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        cmd["self_check_detect_changes"] = SecUtils.detectChanges(params_["salt"].ToString());
        return null;
    }

    public Dictionary<string, object> self_check_downloaded_from(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        cmd["self_check_downloaded_from"] = SecUtils.downloadedFrom(params_["salt"].ToString());
        return null;
    }

    public Dictionary<string, object> self_check_classes(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        cmd["self_check_classes_check"] = SecUtils.classes_val;
        return null;
    }

    /// <summary>
    /// Increments an event only on the Android implementation, outside DryMode, and when value
    /// parses as int. cmd["gpgs_increment"] is unboxed as bool and defaults to true; false skips
    /// the increment.
    /// </summary>
    public Dictionary<string, object> gpgs_increment_event(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        if (ClassSingleton<LibModel>.get.DryMode == true)
        {
            return null;
        }

        bool gpgsIncrement = (bool)DictionaryUtils.GetValueOrDefault<string, object>(cmd, "gpgs_increment", true);

        if (gpgsIncrement == false)
        {
            return null;
        }

        if (MonoSingleton<SocialAPI>.isInstantinated)
        {
            if (MonoSingleton<SocialAPI>.get.SocialAPIImpl is SocialAPI_Android)
            {
                try
                {
                    int value;
                    if (int.TryParse(DictionaryUtils.GetValueOrDefault<string, object>(params_, "value", string.Empty).ToString(), out value))
                    {
                        (MonoSingleton<SocialAPI>.get.SocialAPIImpl as SocialAPI_Android).incrementEvent(params_["event_id"] as string, value);
                    }
                }
                catch (Exception r)
                {
                    fxLog.Error(r);
                }
            }
        }
        return null;
    }
    
    public Dictionary<string, object> apply_base_edit(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        return null;
    }
    
    public Dictionary<string, object> save_battle(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        return null;
    }

    /// <summary>
    /// Requests a new user id through LibProcessor when App exists and new_uid is non-empty. This
    /// runs in DryMode too.
    /// </summary>
    public Dictionary<string, object> change_uid(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        string new_uid = DictionaryUtils.GetValueOrDefault<string, object>(params_, "new_uid", string.Empty).ToString();
        if (MonoSingleton<App>.isInstantinated == false  || string.IsNullOrEmpty(new_uid))
        {
            return null;
        }

        ClassSingleton<LibProcessor>.get.SetNeedNewUserId(new_uid);

        return null;
    }

    /// <summary>
    /// Copies every parameter into cmd, overwriting existing keys. Because ExecuteModifier puts the
    /// "modifier" entry into params_, cmd["modifier"] is also set to this handler's name.
    /// </summary>
    public Dictionary<string, object> save_params_to_cmd(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
    {
        if (params_ == null || params_.Count == 0)
        {
            return null;
        }

        foreach (KeyValuePair<string, object> pair_0 in params_)
        {
            cmd[pair_0.Key] = pair_0.Value;
        }

        return null;
    }
}
