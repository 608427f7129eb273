/*
 * Converts a value to an enum member when Enum.IsDefined accepts it, and returns false otherwise.
 */
using System;

public static class EnumUtils{
    public static bool TryParse<TEnum>(object value,out TEnum val){
        //Вроді як старший mono не має нормального enum.TryParse
        val = default (TEnum);
        Type enumType = typeof(TEnum);
        if (enumType.IsEnum.Equals(false)){
            return false;
        }

        string enumValue = value.ToString();
        // A string must match a member name exactly, including case. On false, val stays at its
        // default.
        if (Enum.IsDefined(enumType, value) == true) {
            val = (TEnum) Enum.Parse(enumType, enumValue);
            return true;
        }

        return false;
    }
}
