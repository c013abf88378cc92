/*
 * Declares keyed storage of IConvertible values with typed getters. Each getter comes as a pair:
 * one takes only the key, and the other also takes a default value.
 */
using System;
namespace VelriRen.Data
{
    public interface IKeyValueStore
    {
        void SetValue(string key, IConvertible value);

        void RemoveValue(string key);

        bool HasValue(string key);

        /// <summary>
        /// The key defaults to null here and in the single-argument GetLong, GetDateTime and
        /// GetString.
        /// </summary>
        IConvertible GetValue(string key = null);

        bool GetBoolean(string key);

        bool GetBoolean(string key, bool defaultVal);

        int GetInt(string key);

        int GetInt(string key, int defaultVal);

        long GetLong(string key = null);

        long GetLong(string key, long defaultVal);

        float GetFloat(string key);

        float GetFloat(string key, float defaultVal);

        double GetDouble(string key);

        double GetDouble(string key, double defaultVal);

        DateTime GetDateTime(string key = null);

        DateTime GetDateTime(string key, DateTime defaultValue);

        string GetString(string key = null);

        string GetString(string key, string defaultVal);

        void ClearAll();
    }
}
