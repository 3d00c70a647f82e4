/*
 * Three interchangeable places to keep an activation code string behind IActivationStore: an
 * in-memory field, one registry value under HKLM, or an appSettings entry in another program's exe
 * configuration file, found through the registry. Remove in each store writes an empty string
 * rather than deleting the entry, and ParseActivationCode treats that as not activated.
 */
using System;
using Microsoft.Win32;
using System.Configuration;
using System.IO;



interface IActivationStore
{
    void Save(Int32 functionNumber, string val);
    string Load(Int32 functionNumber);
    void Remove(Int32 functionNumber);
}
class MemoryActivationStore : IActivationStore
{
    /// <summary>
    /// One slot shared by all function numbers, so a later Save overwrites an earlier one.
    /// </summary>
    private string valu;
    public void Save(Int32 functionNumber, string val)
    {
        valu = val;
    }
    public string Load(Int32 functionNumber)
    {
        return valu;
    }
    public void Remove(Int32 functionNumber)
    {
        Save(functionNumber, "");
    }
}

class RegistryActivationStore : IActivationStore
{
    public void Save(Int32 functionNumber, string val)
    {
        // write in registry
        RegistryKey rk = Registry.LocalMachine.OpenSubKey("SOFTWARE", true);
        rk.CreateSubKey("ZendeZa");
        rk = rk.OpenSubKey("ZendeZa", true);
        rk.CreateSubKey("H24");
        rk = rk.OpenSubKey("H24", true);
        rk.SetValue("wh", val);
        rk.Close();
    }

    public string Load(Int32 functionNumber)
    {
        RegistryKey rk = Registry.LocalMachine.OpenSubKey("SOFTWARE", false);
        rk = rk.OpenSubKey("ZendeZa", true);
        rk = rk.OpenSubKey("H24", true);
        string val = (string)rk.GetValue("wh");
        rk.Close();
        return val;
    }

    public void Remove(Int32 functionNumber)
    {
        Save(functionNumber, "");
    }
}
class ConfigFileActivationStore : IActivationStore
{
    private string _pathToConfigurationFile;

    /// <summary>
    /// Reads InstallLocation from HKCU\SOFTWARE\Zendeza\H24\Client and targets
    /// InstallLocation\Client\Client.exe; if any key is absent, a NullReferenceException is thrown
    /// at construction.
    /// </summary>
    public ConfigFileActivationStore()
    {
        RegistryKey rk = Registry.CurrentUser.OpenSubKey("SOFTWARE", false);
        rk = rk.OpenSubKey("Zendeza", true);
        rk = rk.OpenSubKey("H24", true);
        rk = rk.OpenSubKey("Client", true);
        string pathProgramFiles = Path.Combine(((string)rk.GetValue("InstallLocation")), "Client");
        _pathToConfigurationFile = Path.Combine(pathProgramFiles, "Client.exe");

        rk.Close();
    }

    /// <summary>
    /// Only function number 1 maps to a setting name ("class-array-size"); every other number gives
    /// "", which makes Save do nothing and Load return "".
    /// </summary>
    private string ConvertFunctionNumberToString(Int32 functionNumber)
    {
        string s = "";
        const Int32 USEFUL_FUNCTION_NUMBER = 1;

        switch (functionNumber)
        {
            case USEFUL_FUNCTION_NUMBER:
                s = "class-array-size";
                break;
        }
        return s;
    }

    public void Save(Int32 functionNumber, string val)
    {
        string appConfigName = ConvertFunctionNumberToString(functionNumber);
        if (appConfigName == "")
        {
            return;
        }

        Configuration configuration;
        try
        {
            // OpenExeConfiguration takes the executable's path and works on its matching .config
            // file.
            configuration = ConfigurationManager.OpenExeConfiguration(_pathToConfigurationFile);
        }
        catch (Exception e)
        {
            throw new Exception("Trying to open: " + _pathToConfigurationFile + "\nDetails:\n" + e.ToString());
        }


        try
        {
            if (configuration.AppSettings.Settings[appConfigName] == null)
            {
                configuration.AppSettings.Settings.Add(appConfigName, val);
            }
            else
            {
                configuration.AppSettings.Settings[appConfigName].Value = val;
            }

            // A ConfigurationErrorsException during saving is ignored, so the file keeps its
            // earlier value.
            configuration.Save();
        }
        catch (ConfigurationErrorsException)
        {
        }
    }

    public string Load(Int32 functionNumber)
    {
        string appConfigName = ConvertFunctionNumberToString(functionNumber);
        if (appConfigName == "")
        {
            return "";
        }

        Configuration configuration;
        try
        {
            configuration = ConfigurationManager.OpenExeConfiguration(_pathToConfigurationFile);
        }
        catch (Exception e)
        {
            throw new Exception("Trying to open: " + _pathToConfigurationFile + "\nDetails:\n" + e.ToString());
        }

        try
        {
            // A missing setting makes the indexer return null; the exception from reading Value is
            // caught, so Load returns "".
            return configuration.AppSettings.Settings[appConfigName].Value;
        }
        catch (Exception)
        {
            return String.Empty;
        }
    }

    public void Remove(Int32 functionNumber)
    {
        Save(functionNumber, "");
    }
}
