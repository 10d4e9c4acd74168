using System.Text;

namespace TorleLix.Common;

/// <summary>
/// The settings file Acc.ini beside the program: "[Section]" lines followed by "key=value" lines.
/// Section names and keys compare case-insensitively; lines starting with ';' or '#' are comments
/// (not written back). Each save first copies the old file into the "backups" folder beside it
/// (the newest MAX_BACKUPS copies are kept), from where RestoreBackup takes them.
/// </summary>
public class IniFile
{
    public const string FILE_NAME = "Acc.ini";
    private const string BACKUP_FOLDER = "backups";
    private const int MAX_BACKUPS = 10;
    private const int SAVE_DELAY_MS = 2000;

    private static readonly Lazy<IniFile> _instance = new(() =>
    {
        var ini = new IniFile(true);
        ini.Load(Path.Combine(BaseProgram.AppRoot ?? AppContext.BaseDirectory, FILE_NAME));
        return ini;
    });

    private readonly Lock _sync = new();
    private readonly OrderedDictionary<string, IniSection> _sections = new(StringComparer.OrdinalIgnoreCase);
    private readonly bool _writable;
    private Timer? _saveTimer;
    private bool _savePending;

    /// <param name="writable">False for a file that is only read (e.g. to check a backup): it is never written.</param>
    public IniFile(bool writable)
    {
        _writable = writable;
    }

    /// <summary>The program's Acc.ini.</summary>
    public static IniFile Instance => _instance.Value;

    public string FileName { get; private set; } = "";

    public event EventHandler OnReload;

    /// <summary>A snapshot of the sections in file order.</summary>
    public IniSection[] Sections
    {
        get
        {
            lock (_sync) return _sections.Values.ToArray();
        }
    }

    /// <summary>
    /// The blocks that hold no account: GlobalSettings ("GLOBAL") and Settings.Default ("DEFAULT").
    /// </summary>
    public static bool isSpecialBlock(string block)
    {
        return string.Equals(block, GlobalSettings.BLOCK, StringComparison.OrdinalIgnoreCase)
               || string.Equals(block, Settings.DEFAULT_BLOCK, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Reads the file (a missing file gives an empty ini); it becomes this ini's FileName.</summary>
    public void Load(string fileName)
    {
        FileName = Path.GetFullPath(fileName);
        var lines = File.Exists(FileName) ? File.ReadAllLines(FileName) : [];
        lock (_sync)
        {
            _sections.Clear();
            IniSection? current = null;
            foreach (var raw in lines)
            {
                var line = raw.Trim();
                if (line.Length == 0 || line[0] is ';' or '#')
                    continue;
                if (line[0] == '[' && line[^1] == ']')
                {
                    current = AddSectionLocked(line[1..^1].Trim());
                    continue;
                }
                var eq = line.IndexOf('=');
                if (eq > 0 && current != null)
                    current.SetValue(line[..eq].Trim(), line[(eq + 1)..].Trim());
            }
        }
    }

    /// <summary>Reads FileName again and raises OnReload.</summary>
    public void Reload()
    {
        Load(FileName);
        OnReload?.Invoke(this, EventArgs.Empty);
    }

    public IniSection? GetSection(string name)
    {
        if (name == null)
            return null;
        lock (_sync) return _sections.GetValueOrDefault(name);
    }

    /// <summary>The section of that name, added at the end if it does not exist.</summary>
    public IniSection AddSection(string name)
    {
        lock (_sync) return AddSectionLocked(name);
    }

    private IniSection AddSectionLocked(string name)
    {
        if (!_sections.TryGetValue(name, out var section))
            _sections.Add(name, section = new IniSection(name));
        return section;
    }

    public bool RemoveSection(string name)
    {
        lock (_sync) return _sections.Remove(name);
    }

    /// <summary>Sets the key in the block, adding the block if needed.</summary>
    public void SetValue(string block, string key, string value)
    {
        AddSection(block).SetValue(key, value);
    }

    /// <summary>Saves a little later; requests arriving meanwhile share that one save.</summary>
    public void RequestSave()
    {
        if (!_writable)
            return;
        lock (_sync)
        {
            if (_savePending)
                return;
            _savePending = true;
            _saveTimer ??= new Timer(_ => Save());
            _saveTimer.Change(SAVE_DELAY_MS, Timeout.Infinite);
        }
    }

    /// <summary>Writes the file now (a read-only ini writes nothing) and drops a pending save.</summary>
    public void Close()
    {
        lock (_sync)
        {
            _saveTimer?.Dispose();
            _saveTimer = null;
        }
        if (_writable)
            Save();
    }

    private void Save()
    {
        lock (_sync)
        {
            _savePending = false;
            var text = new StringBuilder();
            foreach (var section in _sections.Values)
            {
                text.Append('[').Append(section.Name).AppendLine("]");
                foreach (var key in section.Keys)
                    text.Append(key.Name).Append('=').AppendLine(key.Value.ReplaceLineEndings(" "));
                text.AppendLine();
            }
            try
            {
                if (File.Exists(FileName))
                    Backup();
                var tmp = FileName + ".tmp";
                File.WriteAllText(tmp, text.ToString());
                File.Move(tmp, FileName, true);
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
                Log.GeneralLog.writeLog("Could not save " + FileName, LogWeight.Error, LogSource.Core, e, true);
            }
        }
    }

    private void Backup()
    {
        var dir = Path.Combine(Path.GetDirectoryName(FileName)!, BACKUP_FOLDER);
        Directory.CreateDirectory(dir);
        File.Copy(FileName, Path.Combine(dir, $"{Path.GetFileName(FileName)}.{DateTime.Now:yyyyMMddHHmmssfff}.bak"), true);
        foreach (var old in BackupsOf(FileName).Skip(MAX_BACKUPS))
            File.Delete(old);
    }

    /// <summary>The backups of the file, newest first.</summary>
    private static IEnumerable<string> BackupsOf(string fileName)
    {
        fileName = Path.GetFullPath(fileName);
        var dir = Path.Combine(Path.GetDirectoryName(fileName)!, BACKUP_FOLDER);
        return Directory.Exists(dir)
            ? Directory.GetFiles(dir, Path.GetFileName(fileName) + ".*.bak").OrderDescending(StringComparer.Ordinal)
            : [];
    }

    /// <summary>
    /// Copies the newest backup of the file that <paramref name="isValid"/> accepts over the file.
    /// False when there is none.
    /// </summary>
    public bool RestoreBackup(string fileName, Func<string, bool> isValid)
    {
        foreach (var backup in BackupsOf(fileName))
        {
            if (!isValid(backup))
                continue;
            File.Copy(backup, fileName, true);
            return true;
        }
        return false;
    }

    /// <summary>A "[Name]" block and its keys in file order.</summary>
    public class IniSection(string name)
    {
        private readonly OrderedDictionary<string, IniKey> _keys = new(StringComparer.OrdinalIgnoreCase);

        public string Name { get; } = name;

        public IReadOnlyCollection<IniKey> Keys
        {
            get
            {
                lock (_keys) return _keys.Values.ToArray();
            }
        }

        public IniKey? GetKey(string key)
        {
            if (key == null)
                return null;
            lock (_keys) return _keys.GetValueOrDefault(key);
        }

        public void SetValue(string key, string value)
        {
            lock (_keys)
            {
                if (_keys.TryGetValue(key, out var k))
                    k.Value = value;
                else
                    _keys.Add(key, new IniKey(key, value));
            }
        }
    }

    public class IniKey(string name, string value)
    {
        public string Name { get; } = name;
        public string Value { get; set; } = value;
    }
}
