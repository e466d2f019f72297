/*
 * Serializes and deserializes with one shared Newtonsoft setup that the static constructor builds
 * once. Null members are left out, unknown JSON members are ignored, reference loops are skipped
 * and dates use yyyy-MM-dd HH:mm:ss.
 */
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace RALNOVIA.M3App.Helpers;

/// <summary>
/// Json转换帮助类
/// </summary>
public class JsonHelper
{
    #region 属性，构造函数
    /// <summary>
    /// 序列化设置
    /// </summary>
    private static JsonSerializerSettings _jsonSettings;

    //静态构造函数，在内部设定：配置JsonNet以忽略嵌套对象中的循环引用和空值
    static JsonHelper()
    {
        IsoDateTimeConverter timeConverter = new IsoDateTimeConverter { DateTimeFormat = "yyyy-MM-dd HH:mm:ss" };
        _jsonSettings = new JsonSerializerSettings()
        {
            MissingMemberHandling = MissingMemberHandling.Ignore,
            NullValueHandling = NullValueHandling.Ignore,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore//循环引用忽略
        };
        _jsonSettings.Converters.Add(timeConverter);
    }
    #endregion


    #region 序列化操作

    /// <summary>
    /// 序列化对象操作
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="obj"></param>
    /// <returns></returns>
    public static string ToJson<T>(T obj)
    {
        // A null object gives an empty string, not the JSON literal null.
        if (obj == null)
            return string.Empty;
        return JsonConvert.SerializeObject(obj, Formatting.None, _jsonSettings);
    }
    #endregion

    #region 反序列化JSON

    /// <summary>
    /// 反序列化JSON
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="json"></param>
    /// <returns></returns>
    public static T ToObject<T>(string json)
    {
        // Properties missing from the JSON keep their defaults, and extra JSON members are dropped
        // without error.
        return JsonConvert.DeserializeObject<T>(json, _jsonSettings);
    }
    #endregion
}
