/*
 * Attribute that tags label-widget fields of a form with a localization key. InitializeFilter
 * reads each tagged public field of the given type, looks the key up through L10N and stores the
 * resulting string as that widget's Filter. Keyboard later applies that string as a
 * case-insensitive regex whose matches are removed from typed text.
 */
using UnityEngine;
using System.Reflection;
using System;
using PureGUI;

public class Filter : System.Attribute
{
    string _confgKey;

    public Filter(string filterConfgKey)
    {
        _confgKey = filterConfgKey;
    }

    public static void InitializeFilter(Type certainType, PureForm form)
    {
        if (!MonoSingleton<GUIBehaviour>.isInstantinated)
        {
            return;
        }
        if (!MonoSingleton<GUIBehaviour>.get.Initialized)
        {
            return;
        }

        foreach (FieldInfo field in certainType.GetFields())
        {

            Filter[] arr = field.GetCustomAttributes(typeof(Filter), false) as Filter[];

            if (arr == null || arr.Length == 0)
            {
                continue;
            }

            Filter filter = arr[0];
            PureFXFLabelWidget fieldObject;
            string filterString = L10N.GetLocalizedL10NInfo(filter._confgKey);

            if (string.IsNullOrEmpty(filterString))
            {
                continue;
            }

            // A field whose value is not a PureFXFLabelWidget ends the whole scan, so later tagged
            // fields keep their current Filter.
            fieldObject = field.GetValue(form) as PureFXFLabelWidget;

            if (fieldObject == null)
            {
                return;
            }

            fieldObject.Filter = filterString;

        }
    }
}
