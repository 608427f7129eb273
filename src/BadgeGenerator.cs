/*
 * Builds squad badges from an integer seed. The seed starts at the server time in seconds, and
 * GetBadge seeds a new System.Random from it, so a given seed gives the same badge as long as the
 * config arrays stay the same. The previous/next methods move the seed and then build a badge.
 * GetBadge takes two colors and two strings by picking codes from ConfigConstants arrays and
 * resolving them through LibProcessor. Colors are packed into one int, and GetColorFromInt unpacks
 * them into a Unity Color.
 */
using UnityEngine;
using System.Collections.Generic;

public class BadgeGenerator
{
    #region Fields

    /// <summary>
    /// Decimal place multipliers that pack three channels into one int: red takes the millions,
    /// green the thousands and blue the ones.
    /// </summary>
    private const float RED_COEFF = 1000000f;
    private const float GREEN_COEFF = 1000f;

    private int _seed = int.MinValue;

    #endregion

    #region Init

    private BadgeGenerator()
    {
        // Replaces the int.MinValue initializer, so badges from one session start near the current
        // server time.
        _seed = MonoSingleton<SyncQueue>.get.serverTimeSec;
    }

    private static BadgeGenerator _instance = null;

    /// <summary>
    /// Creates the instance on the first call. Later calls return the same instance with whatever
    /// seed it has reached.
    /// </summary>
    public static BadgeGenerator Instance()
    {
        if (_instance == null)
            _instance = new BadgeGenerator();

        return _instance;
    }

    #endregion

    #region Methods

    public SyncData.Badge GetPreviousBadge()
    {
        // Changes the seed before generating, so a following GetBadge returns this same badge.
        _seed--;
        return GetBadge();
    }

    public SyncData.Badge GetNextBadge()
    {
        _seed++;
        return GetBadge();
    }

    public void IncrementSeed()
    {
        _seed++;
    }

    public void DecrementSeed()
    {
        _seed--;
    }

    /// <summary>
    /// Return badge attributes based on Constants. 
    /// </summary>
    /// <returns>Badge attributes.</returns>
    public SyncData.Badge GetBadge()
    {
        // A fresh generator per call is what ties the result to _seed alone. The four draws below
        // must stay in this order, because each one consumes values from rnd. A null or empty
        // array consumes none, which shifts the later picks.
        System.Random rnd = new System.Random(_seed);
        SyncData.Badge badge = new SyncData.Badge();
        badge.back_color = GetRandomColorFromConst(ConfigConstants.squad_badge_back_colors, rnd);
        badge.image_color = GetRandomColorFromConst(ConfigConstants.squad_badge_colors, rnd);
        badge.back = GetRandomStringFromConst(ConfigConstants.squad_badge_backs, rnd);
        badge.image = GetRandomStringFromConst(ConfigConstants.squad_badge_images, rnd);
        return badge;
    }
    
    /// <summary>
    /// Obtain the string from Constant, containing all string values of a certain type.
    /// </summary>
    /// <param name="constant">Type of the entity.</param>
    /// <param name="rndGen">Random generator.</param>
    /// <returns>Random badge entity of the given type.</returns>
    string GetRandomStringFromConst(string[] constant, System.Random rndGen)
    {
        if (constant == null || constant.Length == 0)
            return string.Empty;

        // The upper bound of Next is exclusive, so the index runs from 0 to Length - 1.
        string random_code = constant[rndGen.Next(0, constant.Length)];

        Dictionary<string, object> template = LibProcessor.GetConfigConstantByCode(random_code);

        if (template == null)
            return string.Empty;

        object val = ConfigConstants.GetConstantValue(template);
        if (val != null)
            return val.ToString();
        else
            return string.Empty;
    }

    int GetRandomColorFromConst(string[] constant, System.Random rndGen)
    {
        if (constant == null || constant.Length == 0)
            return 0;

        string random_code = constant[rndGen.Next(0, constant.Length)];

        Dictionary<string, object> template = LibProcessor.GetConfigConstantByCode(random_code);

        if (template == null)
            return 0;

        // The value is expected to be at least three numeric strings. For example, "12", "200",
        // "7" packs to 12*1000000 + 200*1000 + 7 = 12200007.
        string[] val = ConfigConstants.GetConstantValue(template) as string[];
        return (int)(double.Parse(val[0]) * RED_COEFF + double.Parse(val[1]) * GREEN_COEFF + double.Parse(val[2]));
    }

    /// <summary>
    /// Reverses the packing for 12200007: r = 12, leaving 200007; g = 200, leaving 7; b = 7. Each
    /// channel is divided by 255, and alpha keeps Color.white's 1.
    /// </summary>
    public static Color GetColorFromInt(int color)
    {
        Color c = Color.white;

        float r = Mathf.FloorToInt(color / RED_COEFF);
        color -= Mathf.FloorToInt(r * RED_COEFF);
        float g = Mathf.FloorToInt(color / GREEN_COEFF);
        color -= Mathf.FloorToInt(g * GREEN_COEFF);
        float b = color;

        c.r = r / 255f;
        c.g = g / 255f;
        c.b = b / 255f;

        return c;
    }

    #endregion
}
