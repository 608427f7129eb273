/*
 * Static helpers for a UI layer. They replace placeholder sprites with icon prefabs, turn numbers
 * and second counts into short labels, put unit and object models into 3D renderer widgets, and
 * search up widget and transform hierarchies. They also centre an icon beside a text label and map
 * crystal types to objects or atlas images. Icon loading has two steps: a SetIcon overload finds
 * the prefab, by numeric code or by a name-built path, and SetupIcon instantiates it. The time
 * formatters derive minutes, hours and days by integer division of the seconds. They pick each
 * remainder with %, and take their unit labels from GlobalConstants.FormUtilityConstants. All
 * members are static and share no state; deriving from MonoBehaviour lets Instantiate and Destroy
 * be called unqualified.
 */
using System;
using PureGUI;
using UnityEngine;

public class FormUtility : MonoBehaviour
{
    /// <summary>
    /// Thresholds for FormatedDigitsToSeparatoredText. Each comparison there is a strict
    /// greater-than, so exactly 1000, 1000000 or 1000000000 is not abbreviated into the next unit.
    /// </summary>
    private const int billion = 1000000000;

    private const int million = 1000000;

    private const int thousand = 1000;

    /// <summary>
    /// Looks the prefab up by the code's decimal string, with "1" as the second lookup argument. On
    /// a miss it logs a warning naming the code and returns null, and the caller's icon is left
    /// untouched. On a hit, SetupIcon swaps the placeholder for the new instance through the ref.
    /// </summary>
    public static GameObject SetIcon(ref PureSprite icon, int code, string layerName, bool resizeContent = true)
    {
        GameObject iconPrefab = ResourcesManager.FindPrefabForIcon(code.ToString(), "1");
        if (iconPrefab == null)
        {
            fxLog.Warn("FormUtility -> SetIcon", string.Format(GlobalConstants.FormUtilityConstants.IconNotFoundText, code));
            return null;
        }

        return SetupIcon(ref icon, iconPrefab, layerName, resizeContent);
    }

    public static GameObject SetIcon(ref PureSprite icon, string name, string layerName, bool resizeContent = true)
    {
        // The path is "Icons/" + name + ".1", so a name of "gold" gives "Icons/gold.1". The same
        // string is passed twice to the synchronous download below.
        string prefabPath = string.Format("{0}{1}.{2}", "Icons/", name, "1");

        ResourceDownloadHandle handle = MonoSingleton<ResourcesManager>.get.DownloadSync(prefabPath, prefabPath, null);

        // If the requested asset did not load, the handle's replacement asset is used, so a
        // warning is logged only when both are null.
        GameObject iconPrefab = handle.RequestedAsset ?? handle.ReplacementAsset;

        if (iconPrefab == null)
        {
            fxLog.Warn("FormUtility -> SetIcon", string.Format(GlobalConstants.FormUtilityConstants.IconNotFoundText, name));
            return null;
        }

        return SetupIcon(ref icon, iconPrefab, layerName, resizeContent);
    }

    /// <summary>
    /// Uses the same name-based lookup as the overload above, but with no placeholder to replace.
    /// The result is a fresh instance with no copied transform, and only its layer is set from the
    /// layer index.
    /// </summary>
    public static GameObject SetIcon(string name, int layer)
    {
        string prefabPath = string.Format("{0}{1}.{2}", "Icons/", name, "1");

        ResourceDownloadHandle handle = MonoSingleton<ResourcesManager>.get.DownloadSync(prefabPath, prefabPath, null);

        GameObject iconPrefab = handle.RequestedAsset ?? handle.ReplacementAsset;

        if (iconPrefab == null)
        {
            fxLog.Warn("FormUtility -> SetIcon", string.Format(GlobalConstants.FormUtilityConstants.IconNotFoundText, name));
            return null;
        }

        return SetupIcon(iconPrefab, layer);
    }

    /// <summary>
    /// The layer parameter is a layer index, not a name; it is passed straight to
    /// ObjectLayer.SetLayerMask.
    /// </summary>
    private static GameObject SetupIcon(GameObject iconPrefab, int layerName)
    {
        GameObject iconObject = (GameObject)Instantiate(iconPrefab);
        ObjectLayer.SetLayerMask(iconObject, layerName, true);

        return iconObject;
    }

    /// <summary>
    /// Needs an existing placeholder sprite: when icon is null it logs and returns before
    /// instantiating anything. When the prefab has no PureSprite component it returns null and does
    /// not touch icon.
    /// </summary>
    private static GameObject SetupIcon(ref PureSprite icon, GameObject iconPrefab, string layerName, bool resizeContent = true)
    {
        if (icon == null)
        {
            fxLog.Warn("FormUtility -> SetIcon", "icon == null");
            return null;
        }

        GameObject iconObject = (GameObject)Instantiate(iconPrefab);
        PureSprite sprite = iconObject.GetComponent<PureSprite>();
        if (sprite == null)
        {
            return null;
        }

        // Parent, position, size, depth and alignment are copied from the placeholder, so the new
        // sprite takes its place in the layout. Only ResizeContent comes from the argument
        // instead.
        sprite.Transform.Parent = icon.Transform.Parent;
        sprite.Transform.X = icon.Transform.X;
        sprite.Transform.Y = icon.Transform.Y;
        sprite.Transform.Width = icon.Transform.Width;
        sprite.Transform.Height = icon.Transform.Height;
        sprite.Transform.Depth = icon.Transform.Depth;
        sprite.Transform.Align = icon.Transform.Align;
        sprite.Transform.ResizeContent = resizeContent;

        // The layer name is turned into an index with LayerMask.NameToLayer, which gives -1 for a
        // name that is not defined.
        ObjectLayer.SetLayerMask(sprite.gameObject, LayerMask.NameToLayer(layerName), true);

        // Every placeholder value is read before the placeholder's GameObject is destroyed.
        // Assigning icon then points the caller's variable at the new sprite. UpdateTransform
        // applies the copied values to it.
        Destroy(icon.gameObject);
        icon = sprite;
        icon.Transform.UpdateTransform();

        return iconObject;
    }

    /// <summary>
    /// Sets the sprite's text, passed through PureTextHelper.ToDigitNumber when ToDigitNumber is
    /// true. A null widget, or a null or empty value, leaves the current text unchanged.
    /// </summary>
    public static void ControlFormatedDigitsText(PureSprite ps, string val, bool ToDigitNumber)
    {
        if (ps == null)
        {
            return;
        }

        if (string.IsNullOrEmpty(val))
        {
            return;
        }

        ps.Text = ToDigitNumber ? PureTextHelper.ToDigitNumber(val) : val;
    }

    /// <summary>
    /// Same rules as the PureSprite overload, applied to a label widget.
    /// </summary>
    public static void ControlFormatedDigitsText(PureFXFLabelWidget ps, string val, bool ToDigitNumber)
    {
        if (ps == null)
        {
            return;
        }

        if (string.IsNullOrEmpty(val))
        {
            return;
        }

        ps.Text = ToDigitNumber ? PureTextHelper.ToDigitNumber(val) : val;
    }
    
    /// <summary>
    /// Divides by the largest threshold the number exceeds and rounds to two decimals away from
    /// zero. The unit suffix is added after a space. For example, 1234567 exceeds a million, giving
    /// 1.234567, which rounds to 1.23 and prints as "1.23" plus the M constant. 1500 gives 1.5,
    /// since trailing zeros are not printed. Values of 1000 or less, zero and all negatives return
    /// number.ToString() unchanged. The double is formatted with the current culture's decimal
    /// separator.
    /// </summary>
    public static string FormatedDigitsToSeparatoredText(int number)
    {
        string format = string.Empty;
        double numberToFormat = number;
        if (number > billion)
        {
            numberToFormat = Math.Round(number / (double)billion, 2, MidpointRounding.AwayFromZero);
            format = GlobalConstants.FormUtilityConstants.B;
        }
        else if (number > million)
        {
            numberToFormat = Math.Round(number / (double)million, 2, MidpointRounding.AwayFromZero);
            format = GlobalConstants.FormUtilityConstants.M;
        }
        else if (number > thousand)
        {
            numberToFormat = Math.Round(number / (double)thousand, 2, MidpointRounding.AwayFromZero);
            format = GlobalConstants.FormUtilityConstants.K;
        }
        else
        {
            return number.ToString();
        }

        return string.Format("{0} {1}", numberToFormat, format);
    }

    /// <summary>
    /// Unlike ControlFormatedDigitsText, this returns string.Empty for null or empty input rather
    /// than doing nothing. Conversion is on by default.
    /// </summary>
    public static string GetFormatedDigitsText(string val, bool ToDigitNumber = true)
    {
        if (string.IsNullOrEmpty(val))
        {
            return string.Empty;
        }

        return ToDigitNumber ? PureTextHelper.ToDigitNumber(val) : val;
    }

    /// <summary>
    /// Shows the largest non-zero unit plus the remainder of the next unit down, weeks being the
    /// largest. For example, 694800 seconds gives minutes 11580, hours 193, days 8 and weeks 1, so
    /// the output is "1" + w + " 1" + d. The second part is guarded by the total of the smaller
    /// unit, which is non-zero whenever the larger unit is. So exactly 7 days gives a " 0" + d
    /// part, and one hour gives "1h 0m" with the constants' labels.
    /// </summary>
    public static string FormatSecondsForShield(int seconds)
    {
        string fs = string.Empty;
        string ss = string.Empty;
        int minutes = seconds / 60;
        int hours = minutes / 60;
        int days = hours / 24;
        int weeks = days / 7;

        if (weeks != 0)
        {
            fs = string.Format("{0}" + GlobalConstants.FormUtilityConstants.w, weeks);

            if (days != 0)
            {
                ss = string.Format(" {0}" + GlobalConstants.FormUtilityConstants.d, days % 7);
            }
        }
        else if (days != 0)
        {
            fs = string.Format("{0}" + GlobalConstants.FormUtilityConstants.d, days);

            if (hours != 0)
            {
                ss = string.Format(" {0}" + GlobalConstants.FormUtilityConstants.h, hours % 24);
            }
        }
        else if (hours != 0)
        {
            fs = string.Format("{0}" + GlobalConstants.FormUtilityConstants.h, hours);
            if (minutes != 0)
            {
                ss = string.Format(" {0}" + GlobalConstants.FormUtilityConstants.m, minutes % 60);
            }
        }
        else
        {
            // Below one hour the seconds part is always added, so 0 seconds still produces "0" +
            // s. Minutes appear only when at least one full minute remains; for example, 125 gives
            // "2" + m + " 5" + s.
            if (minutes != 0)
            {
                //minutes zero only if 0 minutes and 0 seconds left
                fs = string.Format("{0}" + GlobalConstants.FormUtilityConstants.m + " ", minutes % 60);
            }
            ss = string.Format(
                "{0}" + GlobalConstants.FormUtilityConstants.s, seconds % 60);
        }

        return string.Format("{0}{1}", fs, ss);
    }

    /// <summary>
    /// Leaves out every unit whose value is zero, so 0 seconds returns an empty string. Without
    /// returnThree and with short names, up to four parts follow: days, hours mod 24, minutes mod
    /// 60, seconds mod 60. For example, 3605 gives "1" + h + " 5" + s, because the zero minutes are
    /// dropped. The long-name forms end every part, seconds included, with a space.
    /// </summary>
    public static string FormatSecondsWithoutZeros(int seconds, bool returnThree = false, bool shortTimeNames = false)
    {
        string sd = string.Empty;
        int minutes = seconds / 60;
        int hours = minutes / 60;
        int days = hours / 24;

        if (!returnThree)
        {
            if (shortTimeNames)
            {
                if (days != 0)
                {
                    sd += string.Format("{0}" + GlobalConstants.FormUtilityConstants.d + " ", days);
                }
                if (hours % 24 != 0)
                {
                    sd += string.Format("{0}" + GlobalConstants.FormUtilityConstants.h + " ", hours % 24);
                }
                if (minutes % 60 != 0)
                {
                    sd += string.Format("{0}" + GlobalConstants.FormUtilityConstants.m + " ", minutes % 60);
                }
                if (seconds % 60 != 0)
                {
                    sd += string.Format("{0}" + GlobalConstants.FormUtilityConstants.s, seconds % 60);
                }
            }
            else
            {
                // A single day uses the day constant. Other day counts use the days key pluralised
                // by L10N for that count, with the number written in front.
                if (days == 1)
                {
                    sd += string.Format("{0} " + GlobalConstants.FormUtilityConstants.day + " ", days);
                }
                else if (days != 0)
                {
                    sd += string.Format("{0} " + L10N.GetPluralizedWithoutDigitalValue(GlobalConstants.FormUtilityConstants.days, days.ToString()) + " ", days);
                }
                // The singular hour form is used only when the total hours equal 1, which means
                // less than two hours overall. With a day or more, a remainder of one hour goes
                // through the hrsp branch instead.
                if (hours == 1)
                {
                    sd += string.Format("{0} " + GlobalConstants.FormUtilityConstants.hour + " ", hours);
                }
                else if (hours % 24 != 0)
                {
                    sd += string.Format("{0} " + GlobalConstants.FormUtilityConstants.hrsp + " ", hours % 24);
                }
                if (minutes % 60 != 0)
                {
                    sd += string.Format("{0} " + GlobalConstants.FormUtilityConstants.minp + " ", minutes % 60);
                }
                if (seconds % 60 != 0)
                {
                    sd += string.Format("{0} " + GlobalConstants.FormUtilityConstants.secp + " ", seconds % 60);
                }
            }
        }
        else
        {
            // With returnThree the output is capped at three units. When days are present they are
            // days, hours and minutes, with seconds left out. Otherwise they are hours, minutes
            // and seconds, and zero units are still skipped.
            if (days != 0)
            {
                if (shortTimeNames)
                {
                    sd += string.Format("{0}" + GlobalConstants.FormUtilityConstants.d + " ", days);
                    if (hours % 24 != 0)
                    {
                        sd += string.Format("{0}" + GlobalConstants.FormUtilityConstants.h + " ", hours % 24);
                    }
                    if (minutes % 60 != 0)
                    {
                        sd += string.Format("{0}" + GlobalConstants.FormUtilityConstants.m, minutes % 60);
                    }
                }
                else
                {
                    if (days == 1)
                    {
                        sd += string.Format("{0} " + GlobalConstants.FormUtilityConstants.day + " ", days);
                    }
                    else
                    {
                        sd += string.Format("{0} " + L10N.GetPluralizedWithoutDigitalValue(GlobalConstants.FormUtilityConstants.days, days.ToString()) + " ", days);
                    }
                    if (hours == 1)
                    {
                        sd += string.Format("{0} " + GlobalConstants.FormUtilityConstants.hour + " ", hours);
                    }
                    else if (hours % 24 != 0)
                    {
                        sd += string.Format("{0} " + GlobalConstants.FormUtilityConstants.hrsp + " ", hours % 24);
                    }
                    if (minutes % 60 != 0)
                    {
                        sd += string.Format("{0} " + GlobalConstants.FormUtilityConstants.minp + " ", minutes % 60);
                    }
                }
            }
            else
            {
                if (shortTimeNames)
                {
                    if (hours % 24 != 0)
                    {
                        sd += string.Format("{0}" + GlobalConstants.FormUtilityConstants.h + " ", hours % 24);
                    }
                    if (minutes % 60 != 0)
                    {
                        sd += string.Format("{0}" + GlobalConstants.FormUtilityConstants.m + " ", minutes % 60);
                    }
                    if (seconds % 60 != 0)
                    {
                        sd += string.Format("{0}" + GlobalConstants.FormUtilityConstants.s, seconds % 60);
                    }
                }
                else
                {
                    if (hours == 1)
                    {
                        sd += string.Format("{0} " + GlobalConstants.FormUtilityConstants.hour + " ", hours);
                    }
                    else if (hours % 24 != 0)
                    {
                        sd += string.Format("{0} " + GlobalConstants.FormUtilityConstants.hrsp + " ", hours % 24);
                    }
                    if (minutes % 60 != 0)
                    {
                        sd += string.Format("{0} " + GlobalConstants.FormUtilityConstants.minp + " ", minutes % 60);
                    }
                    if (seconds % 60 != 0)
                    {
                        sd += string.Format("{0} " + GlobalConstants.FormUtilityConstants.secp, seconds % 60);
                    }
                }
            }
        }

        return sd;
    }

    /// <summary>
    /// Peels off days, hours and minutes in turn by subtracting each from the running seconds, and
    /// builds a label only for each non-zero unit. It returns the largest non-zero unit plus the
    /// next unit down, and only if that next unit is non-zero. For example, 90061 gives "1d 1h",
    /// while 3605 gives just the hour part: the next unit, minutes, is zero, and seconds are two
    /// units away. A zero input returns an empty string.
    /// </summary>
    public static string FormatSecondsTwoMaxNoZeros(int seconds, bool fullName = false, bool includeSeconds = true)
    {
        var result = string.Empty;

        const int SecondsInDay = 86400;
        const int SecondsInHour = 3600;
        const int SecondsInMinute = 60;


        var days = seconds / SecondsInDay;

        var formattedDays = string.Empty;

        if (days > 0)
        {
            // fullName asks L10N for the count together with its pluralised unit name. Otherwise
            // the count is followed directly by the short unit constant, with no space.
            if (fullName)
            {
                formattedDays = L10N.GetPluralOfTimeMemberTypeEnum(days, TimeMemberType.day);
            }
            else
            {
                formattedDays = string.Format("{0}{1}", days, GlobalConstants.FormUtilityConstants.d);
            }
        }

        seconds = seconds - days * SecondsInDay;

        var hours = seconds / SecondsInHour;

        var formattedHours = string.Empty;


        if (hours > 0)
        {
            if (fullName)
            {
                formattedHours = L10N.GetPluralOfTimeMemberTypeEnum(hours, TimeMemberType.hour);
            }
            else
            {
                formattedHours = string.Format("{0}{1}", hours, GlobalConstants.FormUtilityConstants.h);
            }
        }

        seconds = seconds - hours * SecondsInHour;

        var minutes = seconds / SecondsInMinute;

        var formattedMinutes = string.Empty;

        if (minutes > 0)
        {
            if (fullName)
            {
                formattedMinutes = L10N.GetPluralOfTimeMemberTypeEnum(minutes, TimeMemberType.minute);
            }
            else
            {
                formattedMinutes = string.Format("{0}{1}", minutes, GlobalConstants.FormUtilityConstants.m);
            }
        }

        seconds = seconds - minutes * SecondsInMinute;

        var formattedSeconds = string.Empty;
        // With includeSeconds false, the seconds part stays empty. An input under one minute then
        // returns an empty string, and a minutes result shows no seconds.
        if (seconds > 0 && includeSeconds)
        {
            if (fullName)
            {
                formattedSeconds = L10N.GetPluralOfTimeMemberTypeEnum(seconds, TimeMemberType.second);
            }
            else
            {
                formattedSeconds = string.Format("{0}{1}", seconds, GlobalConstants.FormUtilityConstants.s);
            }
        }

        // The inner string.Format("{0}", ...) returns its argument unchanged. The second part,
        // when present, is just a leading space followed by that unit's text.
        if (days > 0)
        {
            result = string.Format("{0}{1}", formattedDays,
                                    string.Format("{0}",
                                        string.IsNullOrEmpty(formattedHours) ? string.Empty : " " + formattedHours));
        }
        else if (hours > 0)
        {
            result = string.Format("{0}{1}", formattedHours,
                                    string.Format("{0}",
                                        string.IsNullOrEmpty(formattedMinutes) ? string.Empty : " " + formattedMinutes));
        }
        else if (minutes > 0)
        {
            result = string.Format("{0}{1}", formattedMinutes,
                                    string.Format("{0}",
                                        string.IsNullOrEmpty(formattedSeconds) ? string.Empty : " " + formattedSeconds));
        }
        else
        {
            result = string.Format("{0}", formattedSeconds);
        }
        return result;
    }

    /// <summary>
    /// Unlike FormatSecondsWithoutZeros, this keeps zero units once a larger unit has been shown.
    /// In the default mode seconds are always appended, so 3605 gives "1h 0m 5s" and 0 gives "0" +
    /// s, using the constants' labels. Hours are printed when they or the days are non-zero.
    /// Minutes are printed when they or any larger unit are non-zero.
    /// </summary>
    public static string FormatSeconds(int seconds, bool returnThree = false, bool shortTimeNames = false)
    {
        string sd = string.Empty;
        int minutes = seconds / 60;
        int hours = minutes / 60;
        int days = hours / 24;

        if (!returnThree)
        {
            if (shortTimeNames)
            {
                if (days != 0)
                {
                    sd += string.Format("{0}" + GlobalConstants.FormUtilityConstants.d + " ", days);
                }
                if (hours % 24 != 0 || days != 0)
                {
                    sd += string.Format("{0}" + GlobalConstants.FormUtilityConstants.h + " ", hours % 24);
                }
                if (minutes % 60 != 0 || hours % 24 != 0 || days != 0)
                {
                    sd += string.Format("{0}" + GlobalConstants.FormUtilityConstants.m + " ", minutes % 60);
                }
                sd += string.Format("{0}" + GlobalConstants.FormUtilityConstants.s, seconds % 60);
            }
            else
            {
                // In long form the hour, minute and second parts always use the hrsp, minp and
                // secp constants, whatever the count. Only days switch between the singular
                // constant and the L10N plural.
                if (days == 1)
                {
                    sd += string.Format("{0} " + GlobalConstants.FormUtilityConstants.day + " ", days);
                }
                else if (days != 0)
                {
                    sd += string.Format("{0} " + L10N.GetPluralizedWithoutDigitalValue(GlobalConstants.FormUtilityConstants.days, days.ToString()) + " ", days);
                }
                if (hours % 24 != 0 || days != 0)
                {
                    sd += string.Format("{0} " + GlobalConstants.FormUtilityConstants.hrsp + " ", hours % 24);
                }
                if (minutes % 60 != 0 || hours % 24 != 0 || days != 0)
                {
                    sd += string.Format("{0} " + GlobalConstants.FormUtilityConstants.minp + " ", minutes % 60);
                }
                sd += string.Format("{0} " + GlobalConstants.FormUtilityConstants.secp, seconds % 60);
            }
        }
        else
        {
            // With returnThree and at least one day, days, hours and minutes are always printed,
            // even when zero, and seconds are left out. For example, 86400 gives "1" + d + " 0" +
            // h + " 0" + m.
            if (days != 0)
            {
                if (shortTimeNames)
                {
                    sd += string.Format("{0}" + GlobalConstants.FormUtilityConstants.d + " ", days);
                    sd += string.Format("{0}" + GlobalConstants.FormUtilityConstants.h + " ", hours % 24);
                    sd += string.Format("{0}" + GlobalConstants.FormUtilityConstants.m, minutes % 60);
                }
                else
                {
                    if (days == 1)
                    {
                        sd += string.Format("{0} " + GlobalConstants.FormUtilityConstants.day + " ", days);
                    }
                    else
                    {
                        sd += string.Format("{0} " + L10N.GetPluralizedWithoutDigitalValue(GlobalConstants.FormUtilityConstants.days, days.ToString()) + " ", days);
                    }
                    sd += string.Format("{0} " + GlobalConstants.FormUtilityConstants.hrsp + " ", hours % 24);
                    sd += string.Format("{0} " + GlobalConstants.FormUtilityConstants.minp, minutes % 60);
                }
            }
            else
            {
                // Without days, hours appear only if non-zero, minutes if they or the hours are
                // non-zero, and seconds always.
                if (shortTimeNames)
                {
                    if (hours % 24 != 0)
                    {
                        sd += string.Format("{0}" + GlobalConstants.FormUtilityConstants.h + " ", hours % 24);
                    }
                    if (minutes % 60 != 0 || hours % 24 != 0)
                    {
                        sd += string.Format("{0}" + GlobalConstants.FormUtilityConstants.m + " ", minutes % 60);
                    }
                    sd += string.Format("{0}" + GlobalConstants.FormUtilityConstants.s, seconds % 60);
                }
                else
                {
                    if (hours % 24 != 0)
                    {
                        sd += string.Format("{0} " + GlobalConstants.FormUtilityConstants.hrsp + " ", hours % 24);
                    }
                    if (minutes % 60 != 0 || hours % 24 != 0)
                    {
                        sd += string.Format("{0} " + GlobalConstants.FormUtilityConstants.minp + " ", minutes % 60);
                    }
                    sd += string.Format("{0} " + GlobalConstants.FormUtilityConstants.secp, seconds % 60);
                }
            }
        }

        return sd;
    }

    /// <summary>
    /// Loads the prefab by path, with the path as both arguments, and hands a new instance to the
    /// renderer. SetupForRenderer is not called here, so no LOD, animation or hider setup is done.
    /// When no prefab is found, the renderer keeps whatever object it had.
    /// </summary>
    public static void SetModelToRenderer(PureRenderer3DSetup pureRenderer, string path)
    {
        GameObject modelObject = ResourcesManager.GetPrefab(path, path);

        if (modelObject != null)
        {
            GameObject gObj = (GameObject)Instantiate(modelObject);
            pureRenderer.ObjectToRender = gObj;
        }
    }

    /// <summary>
    /// The unit prefab is found by code and asset version. The instance is prepared with
    /// SetupForRenderer before it is assigned, and animation starts only when animate is true.
    /// </summary>
    public static void SetModelToRenderer(PureRenderer3DSetup pureRenderer, MapObject in_logicMapObject, int unitCode, string asset_version, bool animate = true)
    {
        GameObject modelObject = ResourcesManager.FindPrefabForUnit(unitCode, asset_version);
        if (modelObject != null)
        {
            GameObject gObj = (GameObject)Instantiate(modelObject);
            SetupForRenderer(gObj, in_logicMapObject, animate);

            pureRenderer.ObjectToRender = gObj;
        }
    }

    public static void SetModelToRenderer(PureRenderer3DSetup pureRenderer, MapObject in_logicMapObject, int code, string asset_version, string builderSuffix)
    {
        // The object key is the code's decimal string followed directly by builderSuffix; for
        // example, code 12 with suffix "_b" gives "12_b". This overload always animates the model.
        GameObject modelObject = ResourcesManager.FindPrefabForObject(string.Format("{0}{1}", code.ToString(), builderSuffix), asset_version);

        if (modelObject != null)
        {
            GameObject modelGameObject = (GameObject)Instantiate(modelObject);
            if (modelGameObject != null)
            {
                SetupForRenderer(modelGameObject, in_logicMapObject, true);
                pureRenderer.ObjectToRender = modelGameObject;
            }
        }
    }

    /// <summary>
    /// Prepares an instantiated model for display by checking for optional components one at a
    /// time. It switches the model to its best-look LOD and, when asked, loops the clip on the
    /// BasicTransform's Animation. It then hides the transforms listed by the hider and lets the
    /// effects controller set itself up for GUI display with the map object. Each step is skipped
    /// when its component is missing, and a null object returns at once.
    /// </summary>
    public static void SetupForRenderer(GameObject obj, MapObject in_mapObject, bool in_animate)
    {
        if (obj == null)
        {
            return;
        }

        LODScript lod = obj.GetComponent<LODScript>();
        if (lod != null)
        {
            lod.SwitchToBestLookLOD();
        }

        if (in_animate)
        {
            ObjectPropertiesCommon properties = obj.GetComponent<ObjectPropertiesCommon>();
            if (properties != null && properties.BasicTransform != null)
            {
                Animation animation = properties.BasicTransform.GetComponent<Animation>();

                if (animation != null && animation.clip != null)
                {
                    // Passing true also attaches a PureAnimationTimer to the animated object.
                    SetLoopAnimationAndPlay(ref animation, true);
                }
            }
        }

        PureRendererModelHideTransforms hider = obj.GetComponent<PureRendererModelHideTransforms>();
        if (hider != null)
        {
            hider.SetVisibility(false);
        }

        EffectsControllerBase ec = obj.GetComponent<EffectsControllerBase>();
        if (ec != null)
        {
            EffectsControllerBaseHelper.OnGUISetup(ec, in_mapObject);
        }
    }

    /// <summary>
    /// Expects an Animation with a non-null clip, which SetupForRenderer checks before calling. The
    /// clip's state is found by the clip's name, switched to loop, and played. Each call with
    /// in_usePureAnimation true adds another PureAnimationTimer component.
    /// </summary>
    public static void SetLoopAnimationAndPlay(ref Animation inout_animation, bool in_usePureAnimation)
    {
        string animaName = inout_animation.clip.name;
        inout_animation[animaName].wrapMode = WrapMode.Loop;
        inout_animation.Play(animaName);
        if (in_usePureAnimation)
        {
            inout_animation.gameObject.AddComponent<PureAnimationTimer>();
        }
    }

    /// <summary>
    /// Walks up the PureTransform parents, starting at the sender's own transform, until the
    /// widget's exact runtime type equals T; a subclass of T does not stop the walk. When nothing
    /// matches, the loop halts at the topmost transform. Its widget is returned if it casts to T
    /// with as, and null otherwise.
    /// </summary>
    public static T FindParentWidgetItem<T>(PureWidget sender) where T : class
    {
        if (sender == null)
        {
            return null;
        }
        PureTransform t = sender.Transform;

        if (t == null)
        {
            return null;
        }
        while (t.Parent != null && t.Widget.GetType() != typeof(T))
        {
            t = t.Parent;
        }

        if (t == null)
        {
            return null;
        }
        return t.Widget as T;
    }

    /// <summary>
    /// The search starts at the sender's parent, so a component on the sender itself is never
    /// found. It returns the first ancestor GameObject that has a T component, or null once past
    /// the root.
    /// </summary>
    public static GameObject FindParentObject<T>(GameObject sender) where T : Component
    {
        if (sender == null)
        {
            return null;
        }
        Transform t = sender.transform.parent;
        while (t != null && t.gameObject.GetComponent<T>() == null)
        {
            t = t.parent;
        }

        if (t == null)
        {
            return null;
        }

        return t.gameObject;
    }

    /// <summary>
    /// Sets the layer on the object and then recurses into each child, so every descendant at any
    /// depth ends up on the same layer.
    /// </summary>
    public static void SetLayer(int layer, GameObject _gameObject)
    {
        _gameObject.layer = layer;
        Transform child;
        for (int i = 0; i < _gameObject.transform.childCount; i++)
        {
            child = _gameObject.transform.GetChild(i);
            child.gameObject.layer = layer;
            SetLayer(layer, child.gameObject);
        }
    }

    /// <summary>
    /// Centres the group of icon, gap and text around X = 0, shifted by allXOffsetFromZero. For
    /// example, take icon width 20, gap 4 and text width 56, so the full width is 80. With the icon
    /// on the left, icon X = -40 + 10 = -30 and text X = -40 + 20 + 4 = -16. With the icon on the
    /// right, text X = -40 and icon X = -40 + 56 + 4 + 10 = 30. The method returns without changes
    /// when the icon, its normal state, that state's exSprite or the label is missing.
    /// </summary>
    public static void SetPositionForTextWithIcon(PureSprite icon, PureFXFLabelWidget textSprite, int iconFromTextOffset, int allXOffsetFromZero = 0, bool iconFromLeft = true)
    {
        if (icon == null || icon.NormalState == null || textSprite == null)
        {
            return;
        }

        exSprite iconSpr = icon.NormalState.GetComponent<exSprite>();
        if (iconSpr == null)
        {
            return;
        }

        // No clipping, zero size, middle-left alignment and the MidLeft icon anchor are all set
        // before GetTextWidth is read. The width used below is therefore the one measured under
        // these settings.
        textSprite.SetClipType(TEXT_CLIP_BY_LIMIT_ENUM.NO_CLIP);
        textSprite.Transform.Width = 0;
        textSprite.Transform.Height = 0;
        textSprite.SetTextAlignment(TextAnchor.MiddleLeft);
        iconSpr.anchor = exPlane.Anchor.MidLeft;

        float textWidth = textSprite.GetTextWidth();
        float fullWidth = iconSpr.Size.x + iconFromTextOffset + textWidth;

        if (iconFromLeft)
        {
            icon.Transform.X = -fullWidth / 2f + iconSpr.Size.x / 2f + allXOffsetFromZero;
            textSprite.Transform.X = -fullWidth / 2f + iconSpr.Size.x + iconFromTextOffset + allXOffsetFromZero;
        }
        else
        {
            textSprite.Transform.X = -fullWidth / 2f + allXOffsetFromZero;
            icon.Transform.X = textSprite.Transform.X + textWidth + iconFromTextOffset + iconSpr.Size.x / 2f;
        }

        icon.Transform.UpdateTransform();
        textSprite.Transform.UpdateTransform();
    }

    /// <summary>
    /// Chooses the object that matches the size of the crystal type.
    /// </summary>
    public static T ChooseCrystalObject<T>(CrystalType type, T small, T middle, T bigIcon, T boost)
    {
        // Types ending in _fr return small, _sh return middle, _cr return bigIcon, and
        // statue_booster returns boost. Any other value, none included, returns default(T), which
        // is null for reference types.
        if (type == CrystalType.entity_fr ||
            type == CrystalType.shadow_fr ||
            type == CrystalType.spirit_fr ||
            type == CrystalType.impulse_fr)
        {
            return small;
        }
        if (type == CrystalType.entity_sh ||
            type == CrystalType.shadow_sh ||
            type == CrystalType.spirit_sh ||
            type == CrystalType.impulse_sh)
        {
            return middle;
        }
        if (type == CrystalType.entity_cr ||
            type == CrystalType.shadow_cr ||
            type == CrystalType.spirit_cr ||
            type == CrystalType.impulse_cr)
        {
            return bigIcon;
        }
        if (type == CrystalType.statue_booster)
        {
            return boost;
        }

        return default(T);
    }

    public static void SetupImageToCrystalIcon(CrystalType type, PureSprite icon)
    {
        // The image is set only when CrystallsIcons has an entry for the type and the icon, its
        // normal state and that state's sprite all exist. Otherwise the call does nothing.
        if (GlobalConstants.CrystallsIcons.ContainsKey(type) &&
            icon != null && 
            icon.NormalState != null &&
            icon.NormalState.Sprite != null)
        {
            MonoSingleton<App>.get.AtlasesList.SetupImage(
                GlobalConstants.CrystallsIcons[type],
                icon.NormalState.Sprite);
        }
    }

    /// <summary>
    /// Returns true only when the id is found in one of the atlases and the sprite is applied. For
    /// a null target, an empty id or an id that is not found it returns false and leaves the target
    /// unchanged.
    /// </summary>
    public static bool SetImageFromAtlas(exSprite target, string iconId)
    {
        if (target == null || string.IsNullOrEmpty(iconId))
        {
            return false;
        }

        exAtlas atlas;
        int spriteIndex;

        if (MonoSingleton<App>.get.AtlasesList.FindSpriteAtlasAndSpriteIndexInAtlas(iconId, out atlas, out spriteIndex))
        {
            target.SetSprite(atlas, spriteIndex, false);
            return true;
        }

        return false;
    }

    /// <summary>
    /// The button and the label are handled independently, so either may be null. The font style is
    /// applied whatever the value of gray.
    /// </summary>
    public static void ControlButtonGrayscale(
                                PureButton target,
                                PureFXFLabelWidget targetText,
                                exSpriteFontStyle textStyle,
                                bool gray)
    {
        if (target != null)
        {
            target.SetGrayscalesValueForStates(gray);
        }
        if (targetText != null)
        {
            targetText.FontStyle = textStyle;
        }
    }

    public static CrystalType ConvertStringToCrystalType(string value)
    {
        try
        {
            // A null or empty string maps to none without logging. Enum.Parse is case-sensitive,
            // and a numeric string parses to that value even if no member has it. An unrecognised
            // name throws, and the catch logs it and returns none.
            return !string.IsNullOrEmpty(value) ? (CrystalType)Enum.Parse(typeof(CrystalType), value) : CrystalType.none;
        }
        catch (Exception e)
        {
            fxLog.Error(e);
            return CrystalType.none;
        }
    }
}
