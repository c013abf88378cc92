/*
 * Typed getters that take no key, the keyless form of the IKeyValueStore getters. Each type comes
 * as a pair, one without a default value and one with.
 */
using System;
namespace VelriRen.Data
{
    public interface ITypedGetters
    {
        bool GetBoolean();

        bool GetBoolean(bool defaultVal);

        int GetInt();

        int GetInt(int defaultVal);

        long GetLong();

        long GetLong(long defaultVal);

        float GetFloat();

        float GetFloat(float defaultVal);

        double GetDouble();

        double GetDouble(double defaultVal);

        DateTime GetDateTime();

        DateTime GetDateTime(DateTime defaultVal);

        string GetString();

        string GetString(string defaultVal);
    }
}
