/*
 * Extension method that turns an enum value into display text taken from its DescriptionAttribute.
 */
#region

using System;
using System.ComponentModel;
using System.Linq;

#endregion

namespace CORE.CFD.ViewModels;

public static class Enums
{
    public static string GetEnumDescription(this Enum value)
    {
        // A value with no matching named field, such as a cast number like 99, makes GetField
        // return null, so the ToString text is returned instead.
        if (value.GetType()
                .GetField(value.ToString())
                ?.GetCustomAttributes(typeof(DescriptionAttribute), false) is DescriptionAttribute[] attributes &&
            attributes.Any())
        {
            return attributes.First().Description;
        }

        return value.ToString();
    }
}
