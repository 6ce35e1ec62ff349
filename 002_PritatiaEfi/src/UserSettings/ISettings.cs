/*
 * Declares a store of named settings, with typed overloads for UUIDs, strings, ints, bools and
 * doubles plus generic forms. Get overloads take a fallback value that defaults to an empty
 * string, 0, false or 0.0. TryGet instead returns a bool and passes the value back through an out
 * parameter.
 */
using System;

namespace Pritatia.Efi.UserSettings
{
    public interface ISettings
    {
        PritatiaUUID Get(string name, PritatiaUUID defaultId);
        string Get(string name, string defaultStr = "");
        int Get(string name, int defaultInt = 0);
        bool Get(string name, bool defaultBool = false);
        double Get(string name, double defaultBool = 0.0);
        T Get<T>(string name);
        T Get<T>(string name, T defaultValue);

        bool TryGet<T>(string name, out T value);
        /// <summary>
        /// Non-generic lookup for when the type is known only at run time; the value comes back as
        /// object and the caller must cast it.
        /// </summary>
        bool TryGet(string name, Type t, out object value);

        void Set<T>(string name, T value);
        void Set(string name, PritatiaUUID id);
        void Set(string name, string str);
        void Set(string name, int anInt);
        void Set(string name, bool aBool);
        void Set(string name, double aDouble);
    }
}
