using System.Collections.Generic;

namespace App
{
    /// <summary>
    /// The settings store: values kept per practice ("" for the main practice) by name.
    /// </summary>
    public interface IConfig
    {
        bool GetBool(string practice, string name, bool defaultValue = false);
        int GetInt(string practice, string name, int defaultValue = 0);
        string GetString(string practice, string name, string defaultValue = "");
        List<string> GetStrings(string practice, string name);
        void SetBool(string practice, string name, bool value);
        void SetInt(string practice, string name, int value);
        void SetString(string practice, string name, string value);
        void AddString(string practice, string name, string value);
        void ClearValues(string practice, string name);
        void Reset(string practice);
        void Close();
    }
}
