/*
 * Runs a settings server and a client of it in one process. Main turns KEY=VALUE arguments into
 * setting items, registers ExampleService as the server, connects, and calls the returned proxies.
 * ExampleService gives out one ExampleSettings per name, so repeated calls with the same name
 * reach the same dictionaries. ExampleSettings records each value a key is set to as one of its
 * possible values. After printing, both proxies release their references, and only then do
 * Disconnect and UnregisterServer close the connection and the listener.
 */
namespace Ixvera.IFace.Telemetryalerteri.Example
{
    using Ixvera.Proglibs.Ipc2;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The example's service: one settings object per name.
    /// </summary>
    internal class ExampleService : ITelemetryalerteri
    {
        /// <summary>
        /// Keyed by name and never pruned, so a name's settings last as long as the service.
        /// </summary>
        private readonly Dictionary<string, ExampleSettings> mSettings = new Dictionary<string, ExampleSettings>();

        public ISettings GetSettingsServer(String name)
        {
            // The first call for a name creates its settings object; later calls with that name
            // return the same object.
            if (!mSettings.TryGetValue(name, out ExampleSettings settings))
            {
                settings = new ExampleSettings();
                mSettings[name] = settings;
            }
            return settings;
        }
    }

    /// <summary>
    /// Settings in a dictionary; a key's possible values are the values it has been set to.
    /// </summary>
    internal class ExampleSettings : ISettings
    {
        private readonly Dictionary<string, string> mValues = new Dictionary<string, string>();
        private readonly Dictionary<string, PossibleValues> mSetValues = new Dictionary<string, PossibleValues>();

        public List<SettingItem> GetSetting(List<String> keys)
        {
            // A key that was never set comes back with a null Value.
            return keys.Select(key => new SettingItem() { Key = key, Value = mValues.GetValueOrDefault(key) }).ToList();
        }

        public void SetSetting(List<SettingItem> items)
        {
            foreach (SettingItem item in items)
            {
                mValues[item.Key] = item.Value;
                // Duplicates are kept: setting "a" twice gives Values ["a", "a"].
                GetPossibleValues(item.Key).Values.Add(item.Value);
            }
        }

        public PossibleValues GetPossibleValues(String key)
        {
            if (!mSetValues.ContainsKey(key))
            {
                mSetValues[key] = new PossibleValues();
            }
            return mSetValues[key];
        }
    }

    /// <summary>
    /// Serves the example's settings and, as a client over loopback, sets and reads them back.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // Exit code 2 when there are no arguments or any argument lacks '='.
            if (args.Length == 0 || args.Any(arg => !arg.Contains('=')))
            {
                Console.Error.WriteLine("usage: example KEY=VALUE [KEY=VALUE ...]");
                return 2;
            }
            // Splits at the first '=' only, so "url=a=b" gives key "url" and value "a=b", and "k="
            // gives value "".
            List<SettingItem> items = args.Select(arg => arg.Split('=', 2))
                .Select(pair => new SettingItem() { Key = pair[0], Value = pair[1] }).ToList();

            TelemetryalerteriConnector.RegisterServer(new ExampleService());
            ITelemetryalerteri root = TelemetryalerteriConnector.Connect();
            ISettings settings = root.GetSettingsServer("example");
            settings.SetSetting(items);
            // Reads the keys back in argument order. A key given twice appears twice, each time
            // with its last value.
            foreach (SettingItem item in settings.GetSetting(items.Select(item => item.Key).ToList()))
            {
                Console.WriteLine(item + "; possible values: " + string.Join(", ", settings.GetPossibleValues(item.Key).Values));
            }
            ((IProxy)settings).ReleaseReferences();
            ((IProxy)root).ReleaseReferences();
            // The releases above need the connection still open to reach the server, so they must
            // come before Disconnect.
            TelemetryalerteriConnector.Disconnect(root);
            TelemetryalerteriConnector.UnregisterServer();
            return 0;
        }
    }
}
