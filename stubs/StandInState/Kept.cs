// Part of the stand-ins for the outside libraries CrmLib, Erplib, AbroadBuyLib and BrireTo.XLlib (compiled into
// each of them; not a member of the real libraries): keeps a stand-in's state in the file <name>.json of the
// folder of appSetting standInDataPath (else standin/ of the temp folder), so that the site and the
// scheduler, two processes, work on the same state. Enter() takes the lock and loads what the file holds;
// disposing its answer writes the state back and lets go.
using System;
using System.Configuration;
using System.IO;
using System.Threading;
using Newtonsoft.Json;

internal sealed class Kept<T> : IDisposable where T : class
{
    private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { PreserveReferencesHandling = PreserveReferencesHandling.Objects };
    private readonly string _name;
    private readonly object _sync;
    private readonly Func<T> _get;
    private readonly Action<T> _set;
    private int _depth;

    public Kept(string name, object sync, Func<T> get, Action<T> set)
    {
        _name = name; _sync = sync; _get = get; _set = set;
    }

    public IDisposable Enter()
    {
        Monitor.Enter(_sync);
        if (_depth++ == 0 && File.Exists(FileName())) _set(JsonConvert.DeserializeObject<T>(File.ReadAllText(FileName()), Settings));
        return this;
    }

    public void Dispose()
    {
        try
        {
            if (--_depth > 0) return;
            string file = FileName(), tmp = file + "." + Guid.NewGuid().ToString("N");
            File.WriteAllText(tmp, JsonConvert.SerializeObject(_get(), Settings));
            if (File.Exists(file)) File.Replace(tmp, file, null); else File.Move(tmp, file);
        }
        finally { Monitor.Exit(_sync); }
    }

    private string FileName()
    {
        string dir = ConfigurationManager.AppSettings["standInDataPath"] ?? Path.Combine(Path.GetTempPath(), "standin");
        Directory.CreateDirectory(dir);
        return Path.Combine(dir, _name + ".json");
    }
}
