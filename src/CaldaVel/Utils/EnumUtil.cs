/*
 * Extension method that reads the Description attribute of an enum member so the Chinese labels in
 * CXEnums can be shown, e.g. ESlideStatus.doing returns 进行中.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace CaldaVel.Utils
{
    /// <summary>
    /// 枚举帮助类
    /// </summary>
    public static class EnumUtil
    {
        /// <summary>
        /// 取枚举值上 [Description] 的中文描述，没有描述时返回枚举名
        /// </summary>
        public static string GetEnumDescription(this Enum value)
        {
            string name = value.ToString();
            // For a value with no named member, such as an undefined number, ToString gives
            // digits, GetField returns null, and those digits are returned.
            FieldInfo field = value.GetType().GetField(name);
            if (field != null)
            {
                DescriptionAttribute attr = (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
                if (attr != null)
                {
                    return attr.Description;
                }
            }
            return name;
        }
    }
}
